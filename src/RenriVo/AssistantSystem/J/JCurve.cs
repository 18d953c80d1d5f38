/*
 * Serves named AnimationCurves from a shared registry. The first Init or GetCurve call
 * instantiates the "JCurve" prefab from Resources, copies its name/curve pairs into a static
 * dictionary and destroys the instance. Later lookups read only the dictionary and return null for
 * unknown names.
 */
using UnityEngine;
using System.Collections.Generic;

namespace RenriVo.AssistantSystem.J
{
public class JCurve : MonoBehaviour
{
	[System.Serializable]
	public class Curve
	{
		public string name=string.Empty;
		public AnimationCurve curve;
	}

	public Curve[]					animationCurves;

	// dictionary
	static Dictionary<string,AnimationCurve>	dicAnimationCurve = new Dictionary<string, AnimationCurve>();


// init once
	static bool _isInit=false;
	public static void Init()
	{
		// The flag is set before loading, so a failed load is not retried.
		if(_isInit)return;
		_isInit = true;

		GameObject	tObject = Object.Instantiate(Resources.Load("JCurve", typeof(GameObject)) as GameObject,new Vector3(0,-100,0), Quaternion.Euler(0, 0, 0)) as GameObject;
		if(tObject)
		{
			JCurve	tJCurve = tObject.GetComponent<JCurve>();

			if(tJCurve)
			{
				// put into dictionary
				for(int i=0;i<tJCurve.animationCurves.Length;i++)
				{
					// Dictionary.Add throws on a repeated name, so curve names in the prefab must
					// be unique.
					dicAnimationCurve.Add(tJCurve.animationCurves[i].name,
	                                      tJCurve.animationCurves[i].curve);
				}
			}
			

			Destroy(tObject);			
		}
	}
	
	// Use this for initialization
	void Awake ()
	{
	}
	

	public static AnimationCurve GetCurve(string p_name)
	{
        Init();
		// get animation curve
		if (dicAnimationCurve.ContainsKey(p_name))
		{
			return dicAnimationCurve[p_name];
		}
		else
		{
			return null;
		}

	}
}
} // RenriVo.AssistantSystem.J

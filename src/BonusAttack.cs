/*
 * Builds the attack bonus event: after the shared fields it reads a products map of name to
 * integer amount, and the names are stored upper-cased.
 */
using System.Collections.Generic;

public class BonusAttack : BaseEvent
{
    public Dictionary<string, int> products = new Dictionary<string, int>();

    public static BaseEvent CreateEvent(Dictionary<string, object> dic)
    {
        BonusAttack e = new BonusAttack();
        e.Init(dic);
        return e;
    }

	public override void Init(Dictionary<string, object> dic)
	{
		base.Init(dic);
		products = new Dictionary<string, int>();
		
		if (dic.ContainsKey("products"))
		{
			Dictionary<string, object> pP = dic.GetObject("products") as Dictionary<string, object>;
			
			foreach (KeyValuePair<string, object> kvp in pP)
			{
				// Keys must stay distinct after upper-casing, or Dictionary.Add throws.
				products.Add(System.Convert.ToString(kvp.Key.ToUpper()), System.Convert.ToInt32(kvp.Value));
			}
		}
		else
		{
			products = new Dictionary<string, int>();
		}
	}
}

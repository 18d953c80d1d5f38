/*
 * Tutorial data table that loads three resource text tables (control flags, label ids and texture
 * paths) into dictionaries keyed by prefab name. It exposes them through a shared instance fetched
 * on first use. TutorialConfiguration looks up labelList and textureList by its object's name.
 */
using System.Collections.Generic;

using UnityEngine;

using RenriVo.AssistantSystem.J.JInOut;
using RenriVo.Base;
using RenriVo.Manager;
	
namespace Player.Tutorial
{
	public class TutorialTable : RenriVo.Base.Table
	{
		private static TutorialTable _instance;
		/// <summary>
		/// Fetched from TableManager on first access and then cached; after Destroy, the next
		/// access fetches it again.
		/// </summary>
		public static TutorialTable instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = TableManager.instance.GetTable<TutorialTable>();
				}
		
				return _instance;
			}
		}
		
		/// <summary>
		/// Starts empty, so lookups made before Init find nothing instead of failing on null.
		/// </summary>
		private Dictionary<string, bool> _tutorialControlTable = new Dictionary<string, bool>();
		public Dictionary<string, bool> tutorialControlTable
		{
			get
			{
				return _tutorialControlTable;	
			}
		}
		
		private Dictionary<string, TutorialLabelTable> _labelList = new Dictionary<string, TutorialLabelTable>();
		public Dictionary<string, TutorialLabelTable> labelList
		{
			get
			{
				return _labelList;	
			}
		}
		
		private Dictionary<string, string> _textureList = new Dictionary<string, string>();
		public Dictionary<string, string> textureList
		{
			get
			{
				return _textureList;	
			}
		}
		
		/// <summary>
		/// Loads the tables in a fixed order and stops at the first absent asset, returning false.
		/// Tables parsed before that point stay replaced, and later ones keep their previous
		/// contents, which are empty at first. Example: if only the texture asset is absent,
		/// control and label data are loaded and textureList stays empty.
		/// </summary>
		public override bool Init ()
		{
			TextAsset tutorialControlTableTextAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/TutorialControlTable");
			if (tutorialControlTableTextAsset == null)
			{
				return false;
			}
			
			_tutorialControlTable = TutorialControlTable.Parse(tutorialControlTableTextAsset.text);
			
			TextAsset tutorialLabelTableTextAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/TutorialLabelTable");
			if (tutorialLabelTableTextAsset == null)
			{
				return false;
			}
			
			_labelList = TutorialLabelTable.Parse(tutorialLabelTableTextAsset.text);
			
			TextAsset tutorialTextureTableTextAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/TutorialTextureTable");
			if (tutorialTextureTableTextAsset == null)
			{
				return false;
			}

			_textureList = TutorialTextureTable.Parse(tutorialTextureTableTextAsset.text);
			
			return true;
		}
		
		/// <summary>
		/// Only the cached reference is cleared; the dictionaries are not emptied.
		/// </summary>
		public override void Destroy()
		{
		    _instance = null;	
		}
	}
}

/*
 * Shows a hero's level label 3.5 units above the hero. Update rebuilds the text only when the
 * level differs from the last value shown, so a level-up refreshes the label without formatting a
 * string every frame.
 */
using UnityEngine;
using Player.Hero;

public class UIHeroInfo : MonoBehaviour {

    public UILabel labelLevel;
    public HeroGradeComponent heroGradeComponent;

	private Vector3 offset = new Vector3(0f, 3.5f, 0f);

	private HeroObject _heroObject;

	private int _prevLevel = 0;

	void Update()
	{
		if( _heroObject != null )
		{
			if( _prevLevel != _heroObject.heroProductTable.level )
			{
				_prevLevel = _heroObject.heroProductTable.level;

				labelLevel.text = "Lv " + _heroObject.heroProductTable.level.ToString();
			}
		}
	}

	void LateUpdate()
	{
		if( _heroObject != null )
		{
			NguiController.instance.TransformWorldToNGUI( transform, _heroObject.position + offset );
		}
	}
	
	public void Init(HeroObject heroObject)
	{
		_heroObject = heroObject;

		// Seeding the last shown level keeps the first Update from rewriting the same text.
		_prevLevel = _heroObject.heroProductTable.level;

        labelLevel.text = "Lv " + _heroObject.heroProductTable.level.ToString();
        heroGradeComponent.Init(heroObject.heroProductTable, true);

        // In attack, guild attack, attack mission, training and replay modes, labels of the
        // player's own heroes start hidden; enemy heroes' labels stay visible.
        if (Main.instance.gameMode == Main.GameModeType.ATTACK ||
            Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK ||
            Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION ||
            Main.instance.gameMode == Main.GameModeType.TRAINING ||
            Main.instance.gameMode == Main.GameModeType.REPLAY)
        {
            if (heroObject.isMine == true)
            {
                Hide();
            }
        }
        
            
	}

	public void Hide()
	{
		gameObject.SetActive( false );
	}

	public void Show()
	{
		gameObject.SetActive( true );
	}
}

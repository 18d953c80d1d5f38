/*
 * Fills one row of a popup about a hero held for a limited term. Init stores the hero and writes
 * its face texture, a title, an optional description and an optional elapsed-time line into NGUI
 * widgets, then refreshes the grade display and the background button. descLabel and
 * expiredTimeLabel may be left unassigned: a null reference simply skips that widget.
 */
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

namespace RenriVo.GUI.Components
{
    public class GetTermGrowthHeroPopupListComponent : MonoBehaviour {
    
        public UITexture              heroThumbnail;
        public UISprite               heroBackground;
        public UILabel                heroNameLabel;
        public UILabel                expiredTimeLabel;
        public UILabel                descLabel;
        public HeroGradeComponent     heroGradeComponent;

        private Player.Hero.HeroObject _heroObject;

        public void Init( Player.Hero.HeroObject heroObject ) {
            _heroObject = heroObject;

            heroThumbnail.mainTexture = heroObject.heroResourceTable.heroFaceTexture;

            // The localized title gets four positional arguments in this order: grade, hero name,
            // term length and level. The term length is term_end_ts minus term_start_ts, turned
            // into a single string.
            heroNameLabel.text = string.Format( LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.DeployHeroWindow_acquireHeroPopupTitle ),
                                                heroObject.heroProductTable.grade,
                                                heroObject.heroName,
                                                AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToOneString( ( heroObject.term_end_ts - heroObject.term_start_ts ),
                                                                                                                             false ),
                                                heroObject.getHeroLevel );

            if( descLabel != null ) {
                descLabel.text = LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.DeployHeroWindow_acquireHeroPopupDesc1 );
            }

            if( expiredTimeLabel != null ) {
                expiredTimeLabel.gameObject.SetActive( true );

                // Elapsed time since the hero was obtained is current server time minus
                // term_get_ts. For example, 5000 and 2000 give 3000, which is formatted into the
                // second description string.
                long elpasedTs = AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() - heroObject.term_get_ts;

                expiredTimeLabel.text = string.Format( LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.DeployHeroWindow_acquireHeroPopupDesc2 ),
                                                       AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToString( elpasedTs,
                                                                                                                                 false ) );
            }

            heroGradeComponent.Init( heroObject.heroProductTable, true );
            NguiController.instance.ChangeHeroButton( heroBackground, heroObject.heroProductTable, true );
        }
    }
}

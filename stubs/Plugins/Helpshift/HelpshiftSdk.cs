// Stand-in for the Helpshift SDK for Unity (outside SDK): a support desk service that is not
// rebuilt. It installs, but shows no FAQ screen and receives no push.
using System.Collections.Generic;

namespace Helpshift
{
    public class HelpshiftSdk
    {
        static HelpshiftSdk instance;

        HelpshiftSdk() { }

        public static HelpshiftSdk getInstance()
        {
            if (instance == null)
                instance = new HelpshiftSdk();
            return instance;
        }

        public void install(string apiKey, string domainName, string appId) { }

        public void install(string apiKey, string domainName, string appId, Dictionary<string, object> config) { }

        public void registerForPush(string deviceToken) { }

        public void setUserIdentifier(string identifier) { }

        public void setNameAndEmail(string userName, string email) { }

        public void showFAQs(Dictionary<string, object> configMap) { }

        public void handlePushNotification(string issueId) { }
    }
}

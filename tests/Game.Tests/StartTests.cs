using System;
using System.IO;
using RenriVo.AssistantSystem.J;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class StartMyIniTests
    {
        [Fact]
        public void ShippedSettingsAreRead()
        {
            JWWW.MyIni ini = JWWW.MyIni.Load();
            Assert.Equal(JWWW.MyIni.MarketType.EDITOR, ini.marketType);
            Assert.StartsWith("http://127.0.0.1:", ini.serverInfoURL);
        }
    }
}

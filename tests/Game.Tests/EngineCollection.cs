using System;
using System.IO;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The program keeps its state in singletons and the engine's one scene, so the tests run one at
    /// a time, with the device's data folder in a fresh temporary folder.
    /// </summary>
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection : ICollectionFixture<EngineHost>
    {
    }

    public class EngineHost
    {
        public EngineHost()
        {
            string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataPath);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath);
        }
    }
}

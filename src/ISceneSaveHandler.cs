/*
 * Declares one callback with no arguments that implementing types provide before assets are saved.
 */
namespace RenriVo.GUI.BaseSystem;

public interface ISceneSaveHandler
{
    void OnWillSaveAssets();
}

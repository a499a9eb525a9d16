/*
 * Screen element shown before play. Init disables the title 3D scene and starts a reveal iris.
 * Choosing standard assets starts a conceal iris on this object that names OnIrisFinished, which
 * sends a player with zero progress into the first level's cinematic and any other player to the
 * map.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIElementHDDownload: UIElementBase
{
    private static Notify notify = null;

    public UIElementHDDownload() {}

    protected override void Awake()
    {
        if (notify == null) notify = new Notify(GetType().Name);
        base.Awake();
    }

    public override void Init(Dictionary<string,string> propertyList)
    {
        base.Init(propertyList);

        World3DManager.Instance.disableScene(World3DManager.SceneType.Title, false);

        StackRabbitIris.GoIris(IrisEffect.IrisDirection.Reveal, null, "OnIrisFinished", StackRabbitIris.PatternType.Default);
    }

    public void OnDownloadHD()
    {
        
    }

    public void OnUseStandardAsset()
    {
        StackRabbitIris.GoIris(IrisEffect.IrisDirection.Conceal, gameObject,
                    "OnIrisFinished", StackRabbitIris.PatternType.Default);
    }

    public void OnIrisFinished()
    {
        // Zero progress loads level 3_block_1_color, sets the playing location to (0, 0) and then
        // opens cinematic 1 with MainPlay.
        if (GameData.Instance.PlayerInfo.Progress.GetProgress() == 0)
        {
            DataHolder data = DataHolder.getSingleton();
            data.setLevel("3_block_1_color");

            LevelReader.Instance.loadLevelFromFile("3_block_1_color", false);
            GameData.Instance.CurrentPlayingLevelLocation = new MapLocation(0, 0);

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters["cinematicIndex"] = "1";
            UIManagerMS.Instance.GoToScreen(ScreenType.ST_Cinematic, false, parameters, "MainPlay");
        }
        else
        {
            UIManagerMS.Instance.GoToScreen(ScreenType.ST_Map, false, null, "MainPlay");
        }
    }
}

using UnityEngine;

public class CamResAdapter : MonoBehaviour{

    /// <summary>
    /// Scene camera objects, which will be adjusted to correct size
    /// </summary>
    public Camera[] sceneCams;

    /// <summary>
    /// Scene perspective camera objects, which will be adjusted to correct field
    /// </summary>
    public Camera[] perspectiveCams;
        
    float perspectiveCamOffset = 4f;

    /// <summary>
    /// Set each camera size/perspective to correct container width depending on aspect ratio
    /// </summary>
    void Awake () {
        foreach (var sceneCamera in sceneCams)
            sceneCamera.orthographicSize = GameStaticData.camResAdjust * GameStaticData.normalCamSize;
        if(perspectiveCams != null)
        {
            foreach (var perspectiveCam in perspectiveCams)
                perspectiveCam.fieldOfView = GameStaticData.camResAdjust * (GameStaticData.normalPerspectiveCamField - perspectiveCamOffset) + perspectiveCamOffset;
        }
    }
}

using UnityEngine;

public class FrontendManager : MonoBehaviour
{
  public Camera m_GUICamera;
  
	// Use this for initialization
	void Start ()
  {
    // With vSyncCount 2 a 60 Hz display presents every second refresh, which matches the 30 fps
    // target.
    if (Helpers.IsFixedFrameRate() == true)
    {
      if (Helpers.Is60FPS() == true)
      {
        Application.targetFrameRate = 60;
        QualitySettings.vSyncCount = 1;
      }
      else
      {
        Application.targetFrameRate = 30;
        QualitySettings.vSyncCount = 2;
      }
    }
    else
    {
      Application.targetFrameRate = 60;
      QualitySettings.vSyncCount = 1;
    }

    // Init the main playarea stuff
    playarea.instance.Init();
    // playarea must be initialised and given the GUI camera before any panel is shown.
    playarea.instance.SetCamera(m_GUICamera);
    
    // Just start the pre-intro.
    PreIntroManager.instance.SetPanelActive(true);      
	}
	
	// Update is called once per frame
	void Update () 
  {
    playarea.instance.Update();
	}
}

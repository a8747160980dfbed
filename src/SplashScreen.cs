using UnityEngine;
using UnityEngine.SceneManagement;

public class SplashScreen : MonoBehaviour
{
    [SerializeField]
    private UnityEngine.UI.Image m_splashImage;

    [SerializeField]
    private string m_loadLevel = string.Empty;

    private void Start()
    {
        // This joystick loop code is for PC builds only to ensure compatibility. Otherwise joystick will not be recogized with rewired.
        foreach (var j in Rewired.ReInput.controllers.Joysticks)
        {
            // Assigns every detected joystick to the system player so that its button press can
            // dismiss the splash.
            Rewired.ReInput.players.GetSystemPlayer().controllers.AddController<Rewired.Joystick>(j.id, true);
        }

        // Listens for the Start action on the system player. The delegate is removed in
        // OnDestroy.
        Rewired.ReInput.players.GetSystemPlayer().AddInputEventDelegate(OnStart, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustPressed, RewiredActions.Start);

        // The image starts fully transparent so that it fades in.
        m_splashImage.canvasRenderer.SetAlpha(0.0f);
        FadeIn();
    }

    void OnDestroy()
    {
        Rewired.ReInput.players.GetSystemPlayer().RemoveInputEventDelegate(OnStart);
    }

    private void FadeIn()
    {
        m_splashImage.CrossFadeAlpha(1.0f, 0.5f, false);
    }

    private void FadeOut()
    {
        m_splashImage.CrossFadeAlpha(0.0f, 0.5f, false);
    }
    
    private void OnStart(Rewired.InputActionEventData inputData)
    {
        StartCoroutine(StartLoad());
    }

    private System.Collections.IEnumerator StartLoad()
    {
        FadeOut();
        // The wait matches the 0.5 second fade-out, so the scene loads only once the image is
        // hidden.
        yield return new WaitForSeconds(0.5f);

        SceneManager.LoadScene(m_loadLevel);
    }
}

/*
 * Keeps the single live instance and exposes the manager components on the same GameObject through
 * static accessors. It also exposes the tutorial manager found among its children, even an
 * inactive one. Each accessor returns null while no instance exists, so calls made before Awake or
 * after OnDestroy get null.
 */
using UnityEngine;

[RequireComponent(typeof(NetworkManager))]
[RequireComponent(typeof(GameManager))]
[RequireComponent(typeof(UIManager))]
[RequireComponent(typeof(AudioManager))]
public class Manager : MonoBehaviour {

    static Manager instance = null;
    protected NetworkManager networkManager;
    protected GameManager gameManager;
    protected UIManager uiManager;
    protected AudioManager audioManager;
    protected IngameTutorialManager tutorialManager;

    void Awake()
    {
        // A later Manager's Awake replaces this reference, and destroying either Manager clears
        // it.
        instance = this;
        networkManager = GetComponent<NetworkManager>();
        gameManager = GetComponent<GameManager>();
        uiManager = GetComponent<UIManager>();
        audioManager = GetComponent<AudioManager>();
		tutorialManager = GetComponentInChildren<IngameTutorialManager>(true);
    }

    void OnDestroy()
    {
        instance = null;
    }

    public static bool Exists()
    {
        return instance != null;
    }

    public static Manager Instance()
    {
        return instance;
    }

    public static NetworkManager Network()
    {
        return instance != null ? instance.networkManager : null;
    }

    public static GameManager Game()
    {
        return instance != null ? instance.gameManager : null;
    }

    public static UIManager UI()
    {
        return instance != null ? instance.uiManager : null;
    }

    public static AudioManager Audio()
    {
        return instance != null ? instance.audioManager : null;
    }

	public static IngameTutorialManager Tutorial()
	{
		return instance != null ? instance.tutorialManager : null;
	}

    public static GameMode GameMode()
    {
        // This is also null until GameManager.InitGameMode has created a mode.
        return instance != null && instance.gameManager != null ? instance.gameManager.gameMode : null;
    }
}

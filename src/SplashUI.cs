/*
 * Runs the startup sequence behind the splash screen: version check, game spec data, config, login
 * and user data, then a move to the lobby. Each step starts the next one from its server callback
 * on success, and raises the progress gauge through 10, 30, 50, 60 and 80 to 100. Any failure
 * fills the gauge to 100 and shows a message without retrying, and the flow also stops on a forced
 * update, maintenance or an unknown status.
 */
using Facebook.Unity;
using Lib.TweenAnimation;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SplashUI : MonoBehaviour
{
    [SerializeField]    private Text                versionText;
    [SerializeField]    private Text                guideText;
    [SerializeField]    private GameObject          loginBtnGroup;

    [SerializeField]    private Image               gage;
    /// <summary>
    /// Gauge progress from 0 to 100, shared by every WaitGage run.
    /// </summary>
    [SerializeField]    private float               currentGage = 0;
    private float velocity = 0;

    protected void Awake()
    {
        // Rendering is capped at 45 frames per second.
        Application.targetFrameRate = 45;
        FB.Init();
    }

    protected IEnumerator Start()
    {
        versionText.text = NetworkManager.Instance.GetServerName() + " " + Application.version;
        yield return new WaitForSeconds(1);
        guideText.text = "Connect to candy world..";
        StartCoroutine(WaitGage(10));
        CheckVersion();
    }

    private void ShowHideLoginBtnGroup(bool show)
    {
        loginBtnGroup.GetComponent<CanvasGroup>().blocksRaycasts = show;
        loginBtnGroup.GetComponent<STweenAlpha>().Begin(show ? 0 : 1, show ? 1 : 0);
    }

    private void CheckVersion()
    {
        NetworkManager.Instance.CheckVersion((result, data) =>
        {
            if (result == NetworkState.SUCCESS)
            {
                StartCoroutine(WaitGage(30));
                versionText.text = NetworkManager.Instance.GetServerName() + " " + Application.version + " " + data.spec_version;
                // Status 0 continues, 1 forces an update with no way to continue, 2 offers an
                // update or continuing, and 3 shows a buttonless maintenance message; any other
                // value stops the flow at 30.
                switch (data.status)
                {
                    case 0:
                        CheckSpecData(data.spec_version);
                        break;

                    case 1:
                        MessagePopup.ShowPopup("Need update to new version.", "Update", () =>
                        {
                            Application.OpenURL("market://details?id=com.example.bouncecandyblast");
                        });
                        break;

                    case 2:
                        MessagePopup.ShowPopup("New update available.", "Update", () =>
                        {
                            Application.OpenURL("market://details?id=com.example.bouncecandyblast");
                        }, "Close", () =>
                        {
                            CheckSpecData(data.spec_version);
                        });
                        break;

                    case 3:
                        MessagePopup.ShowPopup("Candy World is under construction.");
                        break;

                    default:
                        break;
                }
            }
            else
            {
                StartCoroutine(WaitGage(100));

                guideText.text = "You need network to go to Candy World.";
            }
        });
    }

    private void CheckSpecData(int specVersion)
    {
        var savedSpecVersion = PlayerPrefs.GetInt(StringValues.Preference.PREF_SPEC_VERSION, 0);
        var savedSpecData = PlayerPrefs.GetString(StringValues.Preference.PREF_SPEC_DATA, string.Empty);
        // The spec data is downloaded only when the server's version differs from the cached one
        // or nothing is cached.
        if (savedSpecVersion != specVersion || string.IsNullOrEmpty(savedSpecData))
        {
            NetworkManager.Instance.GetSpecData(specVersion, (result, data) =>
            {
                if (result == NetworkState.SUCCESS)
                {
                    // Version and data are saved together so the next start can use the cache.
                    PlayerPrefs.SetInt(StringValues.Preference.PREF_SPEC_VERSION, specVersion);
                    PlayerPrefs.SetString(StringValues.Preference.PREF_SPEC_DATA, data);
                    PlayerPrefs.Save();
                    StartCoroutine(WaitGage(50));
                    GetConfig();
                }
                else
                {
                    StartCoroutine(WaitGage(100));

                    guideText.text = "We cannot find the way to Candy World.";
                }
            });
        }
        else
        {
            // The cached JSON is parsed and handed to MetaDataManager.
            var spec = Lib.RapidSheetData.LitJson.JsonMapper.ToObject<SpecData>(savedSpecData);
            MetaDataManager.Instance.SetData(spec);
            StartCoroutine(WaitGage(50));
            GetConfig();
        }
    }

    private void GetConfig()
    {
        NetworkManager.Instance.GetConfig(null, (result, data) =>
        {
            if (result == NetworkState.SUCCESS)
            {
                DataManager.Instance.SetConfig(data.config);
                StartCoroutine(WaitGage(60));
                Login();
            }
            else
            {
                StartCoroutine(WaitGage(100));
                guideText.text = "We are lost to the way to Candy World.";
            }
        });
    }

    private void Login()
    {
        // The first run has no saved id and sends an empty string; the uid the server returns is
        // saved for later logins.
        var uid = PlayerPrefs.GetString(StringValues.Preference.USER_ID, string.Empty);
        LoginToServer(uid);
    }

    private void LoginToGoogle()
    {
    }

    private void LoginToServer(string authId)
    {
        guideText.text = "Asking the ticket for Candy World.";

        var platform = (Application.platform == RuntimePlatform.Android) ? "android" : "ios";
        // In the editor the saved id is prefixed so different ids on the same machine give
        // different device ids.
        var deviceId = Application.isEditor?  authId + SystemInfo.deviceUniqueIdentifier: SystemInfo.deviceUniqueIdentifier;
        NetworkManager.Instance.Login(authId, platform, deviceId, (state, result) =>
        {
            if (state == NetworkState.SUCCESS)
            {
                StartCoroutine(WaitGage(80));
                PlayerPrefs.SetString(StringValues.Preference.USER_ID, result.uid.ToString());
                PlayerPrefs.Save();

                GetUserData();
            }
            else
            {
                StartCoroutine(WaitGage(100));
                guideText.text = "Candy World is too busy.";
            }
        });
    }

    private void GetUserData()
    {
        NetworkManager.Instance.GetUserInfo((state, result) =>
        {
            if (state == NetworkState.SUCCESS)
            {
                DataManager.Instance.InitUserInfo(result);

                StartCoroutine(MoveToLobby());
            }
            else
            {
                StartCoroutine(WaitGage(100));
                guideText.text = "We cannot find you in Candy World.";
            }
        });
    }

    private IEnumerator MoveToLobby()
    {
        // Waits until the gauge is full before changing scenes.
        yield return StartCoroutine(WaitGage(100));

        GameManager.Instance.MoveToScene(Scene.LOBBY);
    }

    private IEnumerator WaitGage(int target)
    {
        // The gauge rises 50 units per second, so 0 to 10 takes 0.2 s. Concurrent runs each add
        // their own step every frame, and each sets the gauge to its own target when it ends.
        while (currentGage < target)
        {
            currentGage += Time.deltaTime * 50;
            gage.fillAmount = currentGage / 100f;
            yield return new WaitForEndOfFrame();
        }
        currentGage = target;
    }
}

/*
 * Runs the ads when no purchase turns them off: an AdMob banner at the bottom center and an
 * animated ad built from a downloaded text list. SetShowAdds starts the list download, registers
 * the AdMob listeners and shows the banner. When the list arrives, Update picks one line and
 * splits it on '*' into a name, a frame URL prefix, a frame count, seconds per frame and a link,
 * then starts one download per frame. When every frame has loaded, PlayVideoAddRenteMex may open
 * the ad menu, Update cycles its frames, and YesPressed opens the link.
 */
using System;
using UnityEngine;

using UnionAssets.FLE;

public class jAddsReader : MonoBehaviour
{

    private WWW wwtext;
    /// <summary>
    /// Set once the downloaded list is handled, so parsing runs only once per SetShowAdds call.
    /// </summary>
    private bool gotText = false;
    string GAMELINKURL;
    public GameObject jAddsMenu;


    public GameObject MovieTextureObject;

    public bool PlayingVideo = false;
    public int numberOfFrames;
    public Texture[] images;
    public string[] urls;

    public WWW[] wwwList;
    /// <summary>
    /// Not reset when the ad stops, so a replay resumes from the frame where it left off.
    /// </summary>
    private int currentFrame;

    float frameTimer;
    /// <summary>
    /// Seconds each frame is shown, read from field 3 of the chosen line; a failed parse leaves 0.
    /// </summary>
    float totalTimeFrame;


    const string MY_BANNERS_AD_UNIT_ID = "YOUR_ADMOB_BANNER_AD_UNIT_ID";
    const string MY_INTERSTISIALS_AD_UNIT_ID = "YOUR_ADMOB_INTERSTITIAL_AD_UNIT_ID";


    bool readyToPlay = false;
    bool IsInterstisialsAdReady = false;

    GoogleMobileAdBanner banner1;



    /// <summary>
    /// A chosen line whose first field equals this name is replaced by the next line.
    /// </summary>
    string MyGameName = "MadDrift";

    public bool showAdds = true;

    /// <summary>
    /// Each call with ads on clears the readiness flags, starts a new list download and adds the
    /// AdMob listeners again.
    /// </summary>
    public void SetShowAdds(bool purchased)
    {
        if(purchased)
        {showAdds = false;}
        else
        {showAdds = true;}
        Debug.Log(showAdds);

        if(showAdds)
        {
            readyToPlay = false;
            PlayingVideo = false;
            gotText = false;
            wwtext = new WWW("http://adserver.example/rentemex/RenteMexAdds.txt");
            SA_Singleton<AndroidAdMobController>.instance.Init(MY_BANNERS_AD_UNIT_ID);
            SA_Singleton<AndroidAdMobController>.instance.SetInterstisialsUnitID(MY_INTERSTISIALS_AD_UNIT_ID);
            SA_Singleton<AndroidAdMobController>.instance.addEventListener("on_interstitial_ad_loaded", OnInterstisialsLoaded);
            SA_Singleton<AndroidAdMobController>.instance.addEventListener("on_interstitial_ad_opened", OnInterstisialsOpen);
            SA_Singleton<AndroidAdMobController>.instance.addEventListener("on_ad_purchase_request", OnInAppRequest);

            CreateBannerBottomCenter();
            B1Show();
        }
    }

    public void PlayVideoAddRenteMex()
    {
        // Nothing is shown until every frame texture has arrived, or after ads have been turned
        // off.
        if (readyToPlay && showAdds)
        {
            PlayingVideo = true;
            jAddsMenu.SetActive(true);
        }
    }

    private void StopVideoAdd()
    {
        PlayingVideo = false;
        jAddsMenu.SetActive(false);
    }

    public void StopAllAdds()
    {
        showAdds = false;
        StopVideoAdd();
        
        B1Hide();
    }

    // Update is called once per frame
    void Update()
    {
        if (gotText && showAdds)
        {
            // With zero frames the check is skipped, and readyToPlay never becomes true, so the ad
            // never opens.
            bool FinishedLoadingFrames = true;
            if(numberOfFrames > 0)
            {
                //Check to see if all the frames are loaded
                for (int i = 0; i < numberOfFrames; i++)
                {
                    // While the ad is playing the load check is skipped and FinishedLoadingFrames
                    // stays true.
                    if (PlayingVideo == false)
                    {
                        if (wwwList[i].isDone == false)
                        {
                            FinishedLoadingFrames = false;
                        }
                    }
                }

                if (!readyToPlay && FinishedLoadingFrames)
                {
                    for (int i = 0; i < numberOfFrames; i++)
                    {
                        images[i] = wwwList[i].texture;
                        // The first frame is shown as a still image until playback starts.
                        MovieTextureObject.GetComponent<UITexture>().mainTexture = images[0];
                    }
                    readyToPlay = true;
                }
            }

            


            // With 4 frames at 0.1 s each, one loop takes 0.4 s; currentFrame wraps to 0 after the
            // last frame.
            if (PlayingVideo && jAddsMenu.activeSelf)
            {
                frameTimer += Time.deltaTime;
                if (frameTimer >= totalTimeFrame)
                {
                    MovieTextureObject.GetComponent<UITexture>().mainTexture = images[currentFrame];
                    //Increment Frame
                    currentFrame++;
                    if (currentFrame >= numberOfFrames)
                    {
                        currentFrame = 0;
                    }
                    frameTimer = 0.0f;
                }
            }
        }

        // Runs once, when the list download has finished and has not been handled yet.
        if (showAdds && wwtext != null && wwtext.isDone && !gotText)
        {
            gotText = true;
            string[] renteMexAdds = wwtext.text.Split('\n');

            //Randomly get one of the Adds to display
            int iTotalNumOfAdds = renteMexAdds.Length;
            // The int overload of Random.Range excludes its upper bound, so a list of n lines
            // picks an index from 0 to n-2, and a single line gives 0.
            int number = UnityEngine.Random.Range(0, iTotalNumOfAdds - 1);
            if (number >= iTotalNumOfAdds)
            {
                return;
            }
            string[] result = renteMexAdds[number].Split('*');

            if (result[0] == MyGameName)
            {
                number++;
                if (number >= renteMexAdds.Length)
                {
                    number = 0;
                }
                result = renteMexAdds[number].Split('*');
            }

            // A line with fewer than five fields is ignored, and no frames are requested.
            if (result.Length < 5)
            {
                return;
            }
            
           
            float.TryParse(result[3], out totalTimeFrame);
            GAMELINKURL = result[4];
            Debug.Log(GAMELINKURL);
            int.TryParse(result[2], out numberOfFrames);
            // A negative count is clamped to 0 so the arrays below can be created.
            if (numberOfFrames < 0)
            {
                numberOfFrames = 0;
            }
            Debug.Log(numberOfFrames);


            images = new Texture[numberOfFrames];
            urls = new string[numberOfFrames];
            wwwList = new WWW[numberOfFrames];

            for (int i = 0; i < numberOfFrames; i++)
            {
                // Frame file names are the prefix plus the index, so the prefix "f" with 3 frames
                // requests f0.png, f1.png and f2.png.
                urls[i] = result[1] + i + ".png";

                
                wwwList[i] = new WWW(urls[i]);
            }

        }
    }

    //Buttons
    public void YesPressed()
    {
        StopVideoAdd();
        // Closes the ad first, then opens the link from field 4 of the chosen line.
        Application.OpenURL(GAMELINKURL);
    }
    public void NoPressed()
    {
        StopVideoAdd();
        Debug.Log("NO");
    }



    private void StartInterstitialAd()
    {
        SA_Singleton<AndroidAdMobController>.instance.StartInterstitialAd();
    }

    private void LoadInterstitialAd()
    {
        SA_Singleton<AndroidAdMobController>.instance.LoadInterstitialAd();
    }

    private void ShowInterstitialAd()
    {
        SA_Singleton<AndroidAdMobController>.instance.ShowInterstitialAd();
    }


    private void CreateBannerBottomCenter()
    {
        banner1 = SA_Singleton<AndroidAdMobController>.instance.CreateAdBanner(TextAnchor.LowerCenter, GADBannerSize.BANNER);
    }

    private void B1Hide()
    {
        banner1.Hide();
    }

    private void B1Show()
    {
        banner1.Show();
    }

    private void B1Refresh()
    {
        banner1.Refresh();
    }

    /// <summary>
    /// Set when the AdMob controller reports that an interstitial is loaded, and cleared when one
    /// opens.
    /// </summary>
    private void OnInterstisialsLoaded()
    {
        IsInterstisialsAdReady = true;
    }

    private void OnInterstisialsOpen()
    {
        IsInterstisialsAdReady = false;
    }

    private void OnInAppRequest(CEvent e)
    {
        string productId = (string)e.data;
        // Shows the product id from the event, then reports the request to the controller as
        // successful.
        AN_PoupsProxy.showMessage("In App Request", "In App Request for product Id: " + productId + " received");

        SA_Singleton<AndroidAdMobController>.instance.RecordInAppResolution(GADInAppResolution.RESOLUTION_SUCCESS);
    }
}

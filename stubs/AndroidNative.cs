// Stand-in for the Android Native plugin: AdMob and the native dialogs and popups are not rebuilt. Each call prints
// what it was told; AdMob's listeners are called only when the host dispatches an event, and the host answers dialogs.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnionAssets.FLE;

namespace UnionAssets.FLE
{
	public class CEvent
	{
		public object data;
	}
}

public class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour, new()
{
	static T one;
	public static T instance => one ? one : (one = new GameObject(typeof(T).Name).AddComponent<T>());
}

public enum GADBannerSize { BANNER }
public enum GADInAppResolution { RESOLUTION_SUCCESS }

public class GoogleMobileAdBanner
{
	public bool shown;
	public void Show() { shown = true; Debug.Log("AdMob: banner shown"); }
	public void Hide() { shown = false; Debug.Log("AdMob: banner hidden"); }
	public void Refresh() => Debug.Log("AdMob: banner refreshed");
}

public class AndroidAdMobController : SA_Singleton<AndroidAdMobController>
{
	public List<GoogleMobileAdBanner> banners = new List<GoogleMobileAdBanner>();
	Dictionary<string, List<Action<CEvent>>> listeners = new Dictionary<string, List<Action<CEvent>>>();

	public void Init(string bannerUnitId) => Debug.Log("AdMob: init, banner unit " + bannerUnitId);
	public void SetInterstisialsUnitID(string unitId) => Debug.Log("AdMob: interstitial unit " + unitId);
	public void addEventListener(string eventName, Action listener) => addEventListener(eventName, e => listener());

	public void addEventListener(string eventName, Action<CEvent> listener)
	{
		if (!listeners.ContainsKey(eventName)) listeners[eventName] = new List<Action<CEvent>>();
		listeners[eventName].Add(listener);
		Debug.Log("AdMob: listening for " + eventName);
	}

	// Called by the host, as the ads service would
	public void dispatch(string eventName, object data)
	{
		Debug.Log("AdMob: event " + eventName);
		if (listeners.TryGetValue(eventName, out var list)) foreach (var l in list) l(new CEvent { data = data });
	}

	public GoogleMobileAdBanner CreateAdBanner(TextAnchor anchor, GADBannerSize size)
	{
		Debug.Log("AdMob: banner " + size + " at " + anchor);
		var banner = new GoogleMobileAdBanner();
		banners.Add(banner);
		return banner;
	}

	public void StartInterstitialAd() => Debug.Log("AdMob: start interstitial");
	public void LoadInterstitialAd() => Debug.Log("AdMob: load interstitial");
	public void ShowInterstitialAd() => Debug.Log("AdMob: show interstitial");
	public void RecordInAppResolution(GADInAppResolution resolution) => Debug.Log("AdMob: in-app resolution " + resolution);
}

public static class AN_PoupsProxy
{
	public static void showMessage(string title, string message) => Debug.Log("Popup: " + title + ": " + message);
}

public enum AndroidDialogResult { YES, NO }

public class AndroidDialog
{
	public static AndroidDialog open;
	public Action<AndroidDialogResult> OnComplete;

	public static AndroidDialog Create(string title, string message, string yes, string no)
	{
		Debug.Log("Dialog: " + title + ": " + message + " [" + yes + "] [" + no + "]");
		return open = new AndroidDialog();
	}

	// Called by the host when the player answers
	public static void Answer(AndroidDialogResult result)
	{
		var d = open;
		open = null;
		d?.OnComplete?.Invoke(result);
	}
}

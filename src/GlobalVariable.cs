/*
 * Holds shared static settings: a button-disable flag, ad service ID strings and a 30-second
 * no-connection timeout.
 */
using UnityEngine;

public class GlobalVariable
{
	public static bool isDisableButton;
	public static string appIDReal = "YOUR_ADMOB_AD_UNIT_ID_1";
	public static string interstitialIDReal = "YOUR_ADMOB_INTERSTITIAL_ID";
	public static string appId = "YOUR_ADMOB_AD_UNIT_ID_2";
	public static string bannerIDReal = "YOUR_ADMOB_BANNER_ID";
	public static string unityID = "YOUR_UNITY_ADS_GAME_ID";
	public static float timeOutNoConnect = 30;
}

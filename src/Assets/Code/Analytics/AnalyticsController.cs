using UnityEngine;
using System;
using Analytics;
using Firebase.Analytics;
using Fabric.Answers;
using Fabric.Crashlytics;
using System.Security.Cryptography;
using System.Text;

public class AnalyticsController : MonoBehaviour 
{		
	public static AnalyticsController _instance;
	public string IOS_API_KEY;
	public string ANDROID_API_KEY;
	
	string uniqueUserID;
	bool isInitialized;
	
	
	
	public AnalyticsController()
	{		
		_instance = this;		
	}
	
	public  static AnalyticsController Instance
    {
        get
        {
            return _instance;
        }
    }
	
	void ActionAdvertisingIdLoaded(GP_AdvertisingIdLoadResult res) {
		GooglePlayUtils.ActionAdvertisingIdLoaded -= ActionAdvertisingIdLoaded;
		
		
		if(res.IsSucceeded) {
			uniqueUserID = res.id;		
		} else {
			Debug.LogWarning("Advertising Id failed to loaed");
		}
		
		CompleteInit();
	}
	
	public void Init()
	{		
		if(isInitialized) return;
		isInitialized = true;
		
		if(Application.isEditor) return;
		
		GooglePlayUtils.ActionAdvertisingIdLoaded += ActionAdvertisingIdLoaded;	
		
		try
		{
			GooglePlayUtils.Instance.GetAdvertisingId();
		} catch(Exception e) {
			Debug.LogError("Cant get adsID " + e.Message);
			uniqueUserID = "0";
			CompleteInit();
		}
	}
	
	void CompleteInit()
	{			
		if(uniqueUserID != null && uniqueUserID != string.Empty)
		{			
			if(Flurry.Instance)
			{
				Flurry.Instance.LogUserID(Md5Sum(uniqueUserID));
			}						
			
			FirebaseAnalytics.SetUserId(uniqueUserID);
		}
		else
		{
			Debug.Log("UserIDfailed: uniqueUserID is empty");		
			if(Flurry.Instance)
			{
				Flurry.Instance.LogError("UserIDfailed", "uniqueUserID is empty");
			}
		}
		
		if(Flurry.Instance)
		{					
			Flurry.Instance.SetLogLevel(LogLevel.CriticalOnly);
				
			Flurry.Instance.StartSession(IOS_API_KEY, ANDROID_API_KEY);
			Flurry.Instance.LogEvent(AnalyticsEvents.APP_STARTED);
		}
		
		
		FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventLogin);
        FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);
						
	}
			
	public string Md5Sum(string strToEncrypt)
	{ 
		if(strToEncrypt == null || strToEncrypt == string.Empty) return string.Empty;
		
		System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
        byte[] bytes = ue.GetBytes(strToEncrypt);

        // hash bytes
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);

        // Convert the hash bytes to a string (base 16)
        string hashString = "";

        for (int i = 0; i < hashBytes.Length; i++)
        {
#if UNITY_WINRT
            hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
#else
			hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
#endif
        }
		
		return hashString.PadLeft(32, '0');
	}
	
	public static void LogEvent(string eventID, System.Collections.Generic.Dictionary<string, string> eventParams = null, bool isTimed = false)
	{		
		if(eventParams != null)
		{			
			if(Flurry.Instance)
			{
				if(isTimed)
				{					
					Flurry.Instance.BeginLogEvent(eventID, eventParams);
				}
				else
				{															
					Flurry.Instance.LogEvent(eventID, eventParams);
				}
			}		
			
			Parameter[] parameters = new Parameter[eventParams.Count];
			System.Collections.Generic.Dictionary<string, object> paramsDic = new System.Collections.Generic.Dictionary<string, object>();
			int i = 0;
			foreach(var pair in eventParams)
			{
			    string key = pair.Key.Replace(" ", string.Empty);
				parameters[i] = new Parameter(key, pair.Value);
				paramsDic[key] = pair.Value;
				++i;
			}						
			
			string evID = eventID.Replace(" ", string.Empty);
			
			FirebaseAnalytics.LogEvent(evID, parameters);
			Answers.LogCustom(evID, paramsDic);			
		} 
		else
		{						
			if(Flurry.Instance)
			{
				if(isTimed)
				{
					Flurry.Instance.BeginLogEvent(eventID);
				}
				else
				{										
					Flurry.Instance.LogEvent(eventID);
				}												
			}			
			
			string evID = eventID.Replace(" ", string.Empty);
			FirebaseAnalytics.LogEvent(evID);
			Answers.LogCustom(evID);
		}
	}
	
	public static void EndLogEvent(string eventID)
	{
		if(Flurry.Instance)
		{
			Flurry.Instance.EndLogEvent(eventID);
		}
	}
		
	public static void LogFirebasePurchase(string pid, float price, string currency)
	{
		Debug.Log("Logging IAP to firebase " + pid +  " " + price  +  " " + currency);		 
		
		Parameter[] results = new[] {new Parameter(FirebaseAnalytics.ParameterValue, (double)price ), new Parameter(FirebaseAnalytics.ParameterCurrency, currency)};
		Debug.Log(FirebaseAnalytics.ParameterValue + " : " + FirebaseAnalytics.ParameterCurrency  + " : " + FirebaseAnalytics.EventEcommercePurchase);			
		FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventEcommercePurchase,
			 results);
		
		Answers.LogPurchase((decimal)price, currency, true, pid, null, pid);
	}
	
	public void Crash()
	{		
		Crashlytics.Crash();			
	}
}

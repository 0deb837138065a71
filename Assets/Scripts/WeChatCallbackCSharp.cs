/*
 * Scene-side front end to WeChat, reached through a lazily found or created singleton. It checks
 * that the app is installed and supported, writes thumbnail and image textures as PNG files under
 * persistentDataPath, and then calls WeChatBinding. Results are reported through OnCallback as a
 * ReturnCode and message, covering both local failures and responses arriving in OnResp.
 * WeChatAppId must be set before Init, which the Instance getter runs as soon as it creates the
 * object.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;

/**
 * 微信SDK的回调函数  
 */
public class WeChat: MonoBehaviour
{
	public const string TAG = "WeChat";
	
	//最后一次操作微信的状态码常量  
	public enum ReturnCode:int
	{
		SUCCESS = 0,          		//正确返回 
		ERROR_COMMON = 1,     		//错误返回－普通错误类型  
		ERROR_USER_CANCEL	 = 2, //错误返回－返回用户按取消   
		ERROR_SENT_FAIL  = 3,    	//错误返回－返回发送不成功
		ERROR_AUTH_DENY = 4,        //错误返回－授权失败 
		ERROR_UNSUPPORT = 5,         //错误返回－微信不支持 
	}  

	/// <summary>
	/// Read only when Init runs.
	/// </summary>
	public static string WeChatAppId = "WECHAT_APP_ID";
	//定义微信回调函数原型  
	public System.Action<ReturnCode, string> OnCallback;
	//获取实例  
	public static WeChat Instance {  
		// Looks for an existing WeChat in the scene first. Only when none is found does it create
		// a GameObject, rename it from the AppName UI variable and call Init, so an object already
		// in the scene is not initialized here.
		get {  
			if (instance== null) {  
				instance = (WeChat)FindObjectOfType(typeof(WeChat));

				if (instance == null) {
					GameObject obj = new GameObject (TAG);
					instance = obj.AddComponent (typeof(WeChat)) as WeChat;
					// The rename must come before Init, because Init registers gameObject.name as
					// the listener.
					instance.gameObject.name = PowerUI.UI.Variables ["AppName"];

					instance.Init ();

					Melberel.Mobile.Util.LogUtil.D (TAG,"Could not locate an WeChat object. WeChat was Generated Automaticly.");
				}

				if (instance == null)  
					Debug.LogError("An instance of " + typeof(WeChat) + " is needed in the scene, but there is none.");  
			}  
			return instance;  
		}  

	}  
	//单例指针  
	protected static WeChat instance;

	/// <summary>
	/// Fixed names, so each share overwrites the previous PNG files.
	/// </summary>
	String thumbnailName = "wechat_thumbnail.png";
	String contentName = "wechat_content.png";
	//初始化微信id  
	public void Init() {  
		WeChatBinding.Init(WeChatAppId, gameObject.name);
	}  
	
	//分享文字
	//text 分享的内容  
	//timeline:true放入朋友圈；false为聊天
	public void ShareTextContent(string text, bool timeline) {  
		
		if (IsWXAppInstalledAndSupported(false))
			WeChatBinding.ShareTextContent(text, timeline);
	}  

	//分享图片
	//thumbnail：缩略图  
	//content：图片数据
	//timeline:true放入朋友圈；false为聊天
	public void ShareImageContent(Texture2D thumbnail, Texture2D content, bool timeline) {  
		
		// Both PNGs are written under persistentDataPath, but only their bare file names are
		// passed on.
		if (IsWXAppInstalledAndSupported(false)) {
			File.WriteAllBytes (Application.persistentDataPath + "/" + thumbnailName, thumbnail.EncodeToPNG ());
			File.WriteAllBytes (Application.persistentDataPath + "/" + contentName, content.EncodeToPNG ());
			WeChatBinding.ShareImageContent(thumbnailName, contentName, timeline);
		}
	}  
	
	
	//分享音乐
	//title：分享的标题  
	//description：分享的描述  
	//thumbnail：缩略图  
	//musicUrl:分享音乐的网页连接
	//musicDataUrl:分享音乐的音乐流
	//timeline:true放入朋友圈；false为聊天
	public void ShareMusicContent(string title, string description, Texture2D thumbnail, 
			string musicUrl, string musicDataUrl, bool timeline) {  
		
		if (IsWXAppInstalledAndSupported(false)) {
			File.WriteAllBytes (Application.persistentDataPath + "/" + thumbnailName, thumbnail.EncodeToPNG ());
		
			WeChatBinding.ShareMusicContent(title, description, thumbnailName,musicUrl,musicDataUrl, timeline);
		}
	}  
	
	
	//分享视频
	//title：分享的标题  
	//description：分享的描述  
	//thumbnail：缩略图  
	//videoUrl:分享音乐的视频链接
	//timeline:true放入朋友圈；false为聊天
	public void ShareVideoContent(string title, string description, Texture2D thumbnail, 
			string videoUrl, bool timeline) {  
		
		if (IsWXAppInstalledAndSupported(false)) {
			File.WriteAllBytes (Application.persistentDataPath + "/" + thumbnailName, thumbnail.EncodeToPNG ());
			WeChatBinding.ShareVideoContent(title, description, thumbnailName,videoUrl, timeline);
		}
	}  
	
	
	//分享链接
	//title：标题  
	//description：描述  
	//imageUrl：图片URL地址
	//webpageUrl：链接
	//timeline:true放入朋友圈；false为聊天
	public void ShareNewsContent(string title, string description, string imageUrl, 
			string webpageUrl, bool timeline) {  
		
		if (IsWXAppInstalledAndSupported(false)) {
			// The download runs in a coroutine and continues in WaitForRequest, so the share, or
			// its failure callback, happens on a later frame.
			StartCoroutine (WaitForRequest (new WWW (imageUrl), title, description, webpageUrl, timeline));
		}
	}
	
	//分享链接
	//title：标题  
	//description：描述  
	//thumbnail：缩略图
	//webpageUrl：链接
	//timeline:true放入朋友圈；false为聊天
	public void ShareNewsContent(string title, string description, Texture2D thumbnail, 
			string webpageUrl, bool timeline) {  
		
		if (IsWXAppInstalledAndSupported(false)) {
			File.WriteAllBytes (Application.persistentDataPath + "/" + thumbnailName, thumbnail.EncodeToPNG ());
			WeChatBinding.ShareNewsContent(title, description, thumbnailName, webpageUrl, timeline);
		}
	}  
	
	/// <summary>
	/// On success it shares the downloaded texture through the Texture2D overload, which checks the
	/// app again; on a download error it reports ERROR_COMMON. The request is disposed in both
	/// cases.
	/// </summary>
	private IEnumerator WaitForRequest (WWW www, string title, string description, string webpageUrl, bool timeline)  
	{  
		yield return www;  
		
		// check for errors  
		if (www.error == null)  {
			ShareNewsContent(title, description, www.texture, webpageUrl, timeline); 
		} else {  
			Callback(ReturnCode.ERROR_COMMON, "Image url texture not found");
		}       
		www.Dispose();
	} 
	
	//检测微信是否已被用户安装  
	public bool IsWXAppInstalledAndSupported(bool promptToInstall=false) {
		if (!WeChatBinding.IsWXAppInstalled ()) {
			if (promptToInstall)
				WeChatBinding.OpenWXAppOnAppStore ();
		}

		bool result = WeChatBinding.IsWXAppInstalled () && WeChatBinding.IsWXAppSupportApi ();

		if (!result) {
			UnityEngine.Debug.Log ("WXApp not install and not supported api");
			Callback (ReturnCode.ERROR_UNSUPPORT, "WXApp not install and not supported api");
		}

		return result;  
	}

	//打开微信应用
	public bool OpenWXApp () {
		return WeChatBinding.OpenWXApp ();
	}

	//微信未安装时引导用户去下载微信
	public void OpenWXAppOnAppStore() {  
		WeChatBinding.OpenWXAppOnAppStore();  
	}  

	//微信分享结果的回调函数  
	private void OnResp(string msg) { 
		UnityEngine.Debug.Log ("WeChatObject OnResp " + msg);

		// Success arrives as 0 and errors as negated enum values, e.g. "-2" becomes
		// ERROR_USER_CANCEL. Any other number maps to ERROR_COMMON, and a non-numeric msg makes
		// int.Parse throw before any callback.
		switch (int.Parse(msg)) {
		case (int) ReturnCode.SUCCESS:			  
			Callback(ReturnCode.SUCCESS, "Success.");
		break;
		  case -(int) ReturnCode.ERROR_COMMON:			  
			  Callback(ReturnCode.ERROR_COMMON, "Error code common.");
		  break;

		  case -(int) ReturnCode.ERROR_USER_CANCEL:			  
			  Callback(ReturnCode.ERROR_USER_CANCEL, "Error code cancel.");
		  break;

		  case -(int) ReturnCode.ERROR_SENT_FAIL :			  
			  Callback(ReturnCode.ERROR_SENT_FAIL, "Error code sent fail.");
		  break;

		  case -(int) ReturnCode.ERROR_AUTH_DENY:			  
			  Callback(ReturnCode.ERROR_AUTH_DENY, "Error code auth deny.");
		  break;

		  case -(int) ReturnCode.ERROR_UNSUPPORT:			  
			  Callback(ReturnCode.ERROR_UNSUPPORT, "Error code unsupport.");
		  break;
		  
		  default:		  
			  Callback(ReturnCode.ERROR_COMMON, "Error code unknow.");
		  break;
		} 
	} 
	
	/// <summary>
	/// Results are dropped when OnCallback is unassigned.
	/// </summary>
	private void Callback(ReturnCode code, string message) {  
		if (OnCallback != null)  {   
			OnCallback(code, message);   
		}   
	} 
} 

/*
 * Static bridge from C# to WeChat functions linked into the iOS app through DllImport
 * "__Internal". Each public method logs on every platform, but it calls its native function only
 * when running as the iPhone player. Elsewhere the share and open calls do nothing and the boolean
 * checks return false. Arguments pass through unchanged.
 */
using UnityEngine;
using System.Runtime.InteropServices;


/// <summary>
/// Every extern is private, so callers reach native code only through the platform-checked wrappers
/// below.
/// </summary>
public class WeChatBinding
{
	//------------------------------------------------------------------------------------
	//
	//                                   分享模块
	//
	//------------------------------------------------------------------------------------
	//分享文字  
	//text 分享的内容  
	//timeline:true放入朋友圈；false为聊天
	[DllImport ("__Internal")]  
	private static extern void __shareTextContent(string text, bool timeline);  
	  
	//分享图片
	//thumbnail：缩略图  
	//content：图片数据 
	//timeline:true放入朋友圈；false为聊天  
	[DllImport ("__Internal")]  
	private static extern void __shareImageContent(string thumbnailPath, string contentPath, bool timeline);  
	  
	  
	//分享音乐
	//title：分享的标题  
	//description：分享的描述  
	//thumbnail：缩略图  
	//musicUrl:分享音乐的网页连接
	//musicDataUrl:分享音乐的音乐流
	//timeline:true放入朋友圈；false为聊天  
	[DllImport ("__Internal")]  
	private static extern void __shareMusicContent(string title, string description, string thumbnailPath,string musicUrl,string musicDataUrl, bool timeline);  
	  
	  
	//分享视频
	//title：分享的标题  
	//description：分享的描述  
	//thumbnail：缩略图  
	//videoUrl:分享音乐的视频链接
	//timeline:true放入朋友圈；false为聊天  
	[DllImport ("__Internal")]  
	private static extern void __shareVideoContent(string title, string description, string thumbnailPath,string videoUrl, bool timeline);  
	  
	  
	//分享新闻
	//title：标题  
	//description：描述  
	//imageUrl：图片URL地址  
	//webpageUrl：链接
	//timeline:true放入朋友圈；false为聊天  
	[DllImport ("__Internal")]  
	private static extern void __shareNewsContent(string title, string description, string thumbnailPath, string webpageUrl, bool timeline);  
	

	//分享非Gif图片
	//thumbnail：缩略图  
	//content：图片数据
	//timeline:true放入朋友圈；false为聊天  
	[DllImport ("__Internal")]  
	private static extern void __shareNonGifContent(string thumbnailPath, string contentPath, bool timeline);  
	  
	//分享Gif图片
	//thumbnail：缩略图  
	//content：图片数据
	//timeline:true放入朋友圈；false为聊天   
	[DllImport ("__Internal")]  
	private static extern void __shareGifContent(string thumbnailPath, string contentPath, bool timeline);  

	//------------------------------------------------------------------------------------
	//
	//                                   登陆模块
	//
	//------------------------------------------------------------------------------------

	//初始化微信  
	[DllImport ("__Internal")]  
	private static extern void _init(string wechatAppId, string listenerGameObject);  
	  
	//检测微信是否已被安装  
	[DllImport ("__Internal")]  
	private static extern bool _isWXAppInstalled();  
	  
	//检测微信的接口版本是否支持  
	[DllImport ("__Internal")]  
	private static extern bool _isWXAppSupportApi();  
	  
	//拉起微信应用程序，移至AppStore进行下载  
	[DllImport ("__Internal")]  
	private static extern void _openWXAppOnAppStore();  
	  
	//打开微信应用
	[DllImport ("__Internal")]  
	private static extern bool _openWXApp();  
	  
	//分享文字  
	//text 分享的内容  
	//timeline:true放入朋友圈；false为聊天
	public static  void ShareTextContent(string text, bool timeline) {
		UnityEngine.Debug.Log ("WeChat Share Text Content");

		if(Application.platform == RuntimePlatform.IPhonePlayer){  
			__shareTextContent(text, timeline);  
		}  
	} 
	
	//分享图片
	//thumbnail：缩略图  
	//content：图片数据
	//timeline:true放入朋友圈；false为聊天  
	public static  void ShareImageContent(string thumbnailPath, string contentPath, bool timeline) {
		UnityEngine.Debug.Log ("WeChat Share Image Content");
		if(Application.platform == RuntimePlatform.IPhonePlayer){  
			// Both arguments are paths the native side reads. WeChat.ShareImageContent passes only
			// the bare names of the PNGs it wrote under persistentDataPath.
			__shareImageContent(thumbnailPath, contentPath,  timeline);  
		}  
	} 
	
	
	//分享音乐
	//title：分享的标题  
	//description：分享的描述  
	//thumbnail：缩略图  
	//musicUrl:分享音乐的网页连接
	//musicDataUrl:分享音乐的音乐流
	//timeline:true放入朋友圈；false为聊天  
	public static  void ShareMusicContent(string title, string description, string thumbnailPath,
	  		string musicUrl,string musicDataUrl,bool timeline) {
		UnityEngine.Debug.Log ("WeChat Share Music Content");
		if(Application.platform == RuntimePlatform.IPhonePlayer){  
			// The thumbnail is a file path, and both URLs are forwarded as plain strings with no
			// checking here.
			__shareMusicContent(title, description, thumbnailPath, musicUrl, musicDataUrl,  timeline);  
		}  
	} 
	
	
	//分享视频
	//title：分享的标题  
	//description：分享的描述  
	//thumbnail：缩略图  
	//videoUrl:分享音乐的视频链接
	//timeline:true放入朋友圈；false为聊天   
	public static  void ShareVideoContent(string title, string description, string thumbnailPath, 
	    		string videoUrl,bool timeline) {
		UnityEngine.Debug.Log ("WeChat Share Video Content");
		if(Application.platform == RuntimePlatform.IPhonePlayer){  
			__shareVideoContent(title, description, thumbnailPath, videoUrl, timeline);  
		}  
	} 
	
	
	//分享新闻
	//title：标题  
	//description：描述  
	//imageUrl：图片URL地址  
	//webpageUrl：链接
	//timeline:true放入朋友圈；false为聊天   
	public static  void ShareNewsContent(string title, string description,
	     		string thumbnailPath,string webpageUrl, bool timeline) {
		UnityEngine.Debug.Log ("WeChat Share New Content");
		if(Application.platform == RuntimePlatform.IPhonePlayer){  
			// The third argument is a thumbnail file path, not a URL. WeChat's URL overload
			// downloads and saves the image before it reaches this point.
			__shareNewsContent(title, description, thumbnailPath, webpageUrl, timeline);  
		}  
	} 
	
	//分享非Gif图片
	//thumbnail：缩略图  
	//content：图片数据
	//timeline:true放入朋友圈；false为聊天  
	public static  void ShareNonGifContent(string thumbnailPath, string contentPath, bool timeline) {
		UnityEngine.Debug.Log ("WeChat Share Non Gif Content");
		if(Application.platform == RuntimePlatform.IPhonePlayer){  
			// Same argument shape as ShareImageContent; the caller chooses between this and the
			// GIF wrapper.
			__shareNonGifContent(thumbnailPath, contentPath, timeline);  
		}  
	} 
	
	//分享Gif图片
	//thumbnail：缩略图  
	//content：图片数据
	//timeline:true放入朋友圈；false为聊天  
	public static  void ShareGifContent(string thumbnailPath, string contentPath, bool timeline) {
		UnityEngine.Debug.Log ("WeChat Share Gif Content");
		if(Application.platform == RuntimePlatform.IPhonePlayer){  
			__shareGifContent(thumbnailPath, contentPath, timeline);  
		}  
	} 	

	//初始化  
	public static void Init(string wechatAppId, string listenerGameObject) {
		// WeChat.Init passes its own GameObject name as the listener, so the object must carry its
		// final name before this runs.
		UnityEngine.Debug.Log ("WeChat Init");
		if(Application.platform == RuntimePlatform.IPhonePlayer){  
			_init(wechatAppId, listenerGameObject);  
		}  
	}  
	
	//检测微信是否已被用户安装  
	public static bool IsWXAppInstalled() {  
		// && short-circuits, so the native query runs only on iOS, and other platforms get false
		// without calling into native code.
		return Application.platform == RuntimePlatform.IPhonePlayer && _isWXAppInstalled();  
	}  
	
	//判断当前微信的版本是否支持OpenApi
	public static bool IsWXAppSupportApi() {  
		// Gated the same way; WeChat requires both this and IsWXAppInstalled to be true before
		// sharing.
		return Application.platform == RuntimePlatform.IPhonePlayer && _isWXAppSupportApi();  
	}  
	
	//微信未安装的话可以引导用户去下载微信  
	public static void OpenWXAppOnAppStore() {  
		// Off iOS this does nothing, so a prompt to install has no effect there.
		if(Application.platform == RuntimePlatform.IPhonePlayer){  
			_openWXAppOnAppStore();  
		}  
	}  
	
	public static bool OpenWXApp()  
	{  
	   // Returns false off iOS; on iOS it returns whatever the native call reports.
	   return Application.platform == RuntimePlatform.IPhonePlayer && _openWXApp();  
	}  

}

/*
 * Captures the screen into a texture and shares it as a PNG through an Android Java helper,
 * optionally blending a square watermark into its lower-left corner first. CaptureScreenshot waits
 * for any earlier capture, then enables the behaviour and raises takeScreenshot. LateUpdate then
 * starts the end-of-frame read and, on the next frame, disables itself and tells GameManager the
 * capture is done. ShareScreenshot writes the stored texture to persistent storage, launches the
 * share and destroys the texture, so each capture can be shared once.
 */
using UnityEngine;
using System.Collections;

public class Share : Singleton<Share>{
	public bool makeWatermark = true;
	public Texture2D watermark;
	
	private Texture2D screenshotTexture;
	private bool screenshotStored = false;
	private bool screenshotInProgress = false;
	
	public bool takeScreenshot;
	public bool resumeGame;
	public int freezeFrame;
	
	private int textureWidth;
	private int textureHeight;
	
	private byte [] jpgBytes;
	
	private void Awake(){
		
		if(makeWatermark && watermark == null)
			Debug.LogError("Watermark not set.");
		textureWidth = Screen.width;
		textureHeight = Screen.height;
		
		screenshotStored = false;
	}
	
		
	/// <summary>
	/// Logs an error and returns when no capture is stored, which includes a second call after a
	/// share has already consumed it.
	/// </summary>
	public void ShareScreenshot(string shareTitle, string subject, string bodytext){
		
		string FileName = "JavelinResult.png";  
		string dirPath = Application.persistentDataPath ;  
		string pngPath = dirPath +"/" + FileName;  

		Texture2D screenshot = null;
		
		if(screenshotTexture == null){
			Debug.LogError("Screenshot texture is null");
			return;
		}
		
		// Same object as the stored capture, so the watermark is drawn into it directly.
		screenshot = screenshotTexture;
		
		if(makeWatermark && watermark != null){
			
			int wmWidth = watermark.width;
			int wmHeight = watermark.height;
			
			// limit watermark width when surface is small
			int maxWatermarkWidth = 129600/textureHeight;
			// The watermark side is the smaller of 129600 divided by the capture height and the
			// watermark width; with a height of 1080 that is 120 pixels.
			if(maxWatermarkWidth > wmWidth)
				maxWatermarkWidth = wmWidth;
			
			int rh = maxWatermarkWidth;
			// Width and height are set equal, so a non-square watermark is stretched to a square.
			int rw = rh;
			
			Texture2D rwatermark = watermark;
			
			if(maxWatermarkWidth != wmWidth || rh != wmHeight)
				rwatermark = ScaleTexture(watermark,rw,rh);

			Color[] wmPixels = rwatermark.GetPixels(0, 0, rw, rh);
			
			int xp = 15;
			int yp = 15;
			
			Color[] ssPixels = screenshot.GetPixels(xp,yp,rw,rh);
			// Each pixel moves toward the watermark by the watermark's alpha: alpha 0 keeps the
			// screenshot pixel, 1 replaces it.
			for(int i = 0; i < ssPixels.Length; i++){
				float alpha = wmPixels[i].a;
				ssPixels[i] = Color.Lerp(ssPixels[i],wmPixels[i],alpha );
				
			}
		
			screenshot.SetPixels(xp,yp,rw,rh,ssPixels);
			
			if(rwatermark != watermark)
				Object.DestroyObject(rwatermark);
		}

		var bytes = screenshot.EncodeToPNG();  

		System.IO.File.WriteAllBytes(pngPath,bytes);  
		
		
		AndroidJavaClass UnityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject myObject = new AndroidJavaObject("com.selsaren.share.Share", currentActivity);
		myObject.Call("LaunchShare", new object[]{shareTitle, subject, pngPath, bodytext});
		
		Object.DestroyObject(screenshotTexture);
		screenshotTexture = null;
	}

	IEnumerator CaptureScreenshotRoutine() {
		yield return new WaitForEndOfFrame();
		// Cleanup data from previous invocation
		if (screenshotTexture != null) {
			Object.DestroyObject(screenshotTexture);
			screenshotTexture = null;
		}

		screenshotTexture = new Texture2D(textureWidth, textureHeight, TextureFormat.RGB24, false);
		screenshotTexture.name = "JavelinResult";

		screenshotTexture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0, false);
		// Apply uploads the read pixels; it runs one frame later, after Update and before the
		// LateUpdate that reports completion.
		yield return true;
		screenshotTexture.Apply();
	}
	
	private void LateUpdate(){
		if (takeScreenshot) {
			StartCoroutine(CaptureScreenshotRoutine());
			takeScreenshot = false;
			resumeGame = true;
		}
		else if (resumeGame) {
			resumeGame = false;
			this.enabled = false; // This behaviour no longer needed
			screenshotInProgress = false;
			GameManager.Instance.ShareResultsScreenshotCompleted();
		}
	}

	public void CaptureScreenshot() {
		StartCoroutine(DoCaptureScreenshot());
	}
	
	private IEnumerator DoCaptureScreenshot() {
		float maxWaitTime = 5.0f;
		float startTime = Time.realtimeSinceStartup;

		// Polls once per frame while another capture is in progress, giving up after five seconds
		// of real time and capturing anyway.
		while(true) {
			if (screenshotInProgress) {
				yield return true;
				// continue looping
			}
			else {
				break;
			}
			if (Time.realtimeSinceStartup - startTime > maxWaitTime) {
				Debug.LogError("Capture screenshot exceeds max waiting time, continuing anyway.");
				break;
			}
		}
		screenshotInProgress = true;
		this.enabled = true; // Enable this behaviour
		takeScreenshot = true;
		resumeGame = false;
		freezeFrame = Time.frameCount;
	}

	public bool IsTakingScreenshot() {
		return takeScreenshot;
	}
	
	private Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight, Texture2D result = null) {

		if (targetWidth == 0 || targetHeight == 0) {
			Debug.LogError("invalid scale size");
			return source;
		}

		if (result == null) {
			result = new Texture2D(targetWidth, targetHeight, source.format, true);
			result.name = "scaled-sharetexture";
		}

		Color[] pixels = result.GetPixels(0);
		// The factors reduce to 1/targetWidth and 1/targetHeight, so each target pixel maps to a
		// normalized source coordinate.
		float incX = (1.0f / source.width) * ((float)source.width / targetWidth);
		float incY = (1.0f / source.height) * ((float)source.height / targetHeight);

		for (int px = 0; px < pixels.Length; px++)
		{
			// Index px splits into column px % targetWidth and row px / targetWidth; with a target
			// width of 4, px 6 samples column 2, row 1, at u = 0.5.
			pixels[px] = source.GetPixelBilinear(incX * ((float)px % targetWidth),
			incY * Mathf.Floor(px / targetWidth));
		}

		result.SetPixels(pixels, 0);
		result.Apply();
		return result;
	}
	
	public void LaunchFacebook() {
		string strFBPageId = "YOUR_FACEBOOK_PAGE_ID";
		string strFBUsername = "examplepage";
		
		AndroidJavaClass UnityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject myObject = new AndroidJavaObject("com.selsaren.share.Share", currentActivity);
		myObject.Call("LaunchFacebook", new object[]{strFBUsername, strFBPageId});
	}

	public bool SharingEnabled() {
		bool sharingEnabled = true;
		return sharingEnabled;
	}
}

using System;
using System.Collections.Generic;

using UnityEngine;

using PowerUI;

using Melberel.Mobile.Util;
using MelbeRel.Common;

using System.Collections;

/// <summary>
/// Base for progress screens: cycles hint messages into elemMsg on a coroutine while the Loading or
/// Progress screen is active.
/// </summary>
public class ScreenBaseProgress: ScreenBase {
    const string TAG = "ScreenBaseProgress";
    protected Element elemMsg;
    protected static string[] msgs;
    protected static int msgLen;
    protected static int msgIndex;
    protected bool progressDone;
    private Coroutine msgCoroutine;
    public bool ProgressDone {
		get {
			return progressDone;
		}
		set {
			progressDone=value;
		}
	}
    public override void SetEventHandlers() {
	    base.SetEventHandlers();
    }
    public ScreenBaseProgress(string elementId, ScreenPage parent) : base(elementId, parent) {
    }
    public override void OnStartScreen(ScreenBundle bundle) {
        base.OnStartScreen(bundle);
        // Messages load only once, because msgs is static.
        if (msgs == null) {
            SetHintMsgs();
        }
        elemMsg.style.display = "block"; 
        progressDone=false;
        // Stop any earlier loop first; otherwise restarting the screen leaves two coroutines
        // writing alternate messages into the same element.
        if (msgCoroutine != null) ToolbarRoot.Instance.StopCoroutine(msgCoroutine);
        msgCoroutine = ToolbarRoot.Instance.StartCoroutine(CoroutineAnimateMsg());
    }
    public static void SetHintMsgs() {
        if (msgs!=null) {
            GC.SuppressFinalize(msgs);
            msgs=null;
        }
        msgIndex = 0;
        msgs = new string[] {UI.Variables["LoadingMsg0"], UI.Variables["LoadingMsg1"],  
            UI.Variables["LoadingMsg2"], UI.Variables["LoadingMsg3"],
            UI.Variables["LoadingMsg4"], UI.Variables["LoadingMsg5"], 
            UI.Variables["LoadingMsg6"], UI.Variables["LoadingMsg7"], 
            UI.Variables["LoadingMsg8"] };
        msgLen = msgs.Length;
    }
    protected IEnumerator CoroutineAnimateMsg() { 
        yield return ToolbarRoot.Instance.StartCoroutine(Wait.WaitForSecRealtime(0.1f));
        // The loop ends once progressDone is set or another screen becomes active, and then the
        // message is moved back below view.
        while (!progressDone && (ScreenBase.ActiveScreen == ScreenPage.Loading
                                 || ScreenBase.ActiveScreen == ScreenPage.Progress)) {
            elemMsg.style.top = "100%";
            // msgIndex is static, so the rotation carries over between screens; with nine
            // messages, index 8 wraps back to 0.
            elemMsg.innerHTML = msgs[msgIndex++];
            elemMsg.LineBreaking(); // refresh wordsBuffers and get actualWidth/Height
            if (msgIndex >= msgLen) {
                msgIndex = 0;
            }
            elemMsg.animate("top:20%;", 0.5f, 0.3f, 0.3f );
            yield return ToolbarRoot.Instance.StartCoroutine(Wait.WaitForSecRealtime(6f));
        }
        elemMsg.style.top = "100%";
    }
    protected void FinishProgressMsg() {
        if (elemMsg != null) {
            elemMsg.style.display = "none";
            elemMsg.style.top = "100%";
        }
    }
}

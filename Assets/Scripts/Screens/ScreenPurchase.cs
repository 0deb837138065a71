/*
 * Sells the full-version product through AppStore, or restores an earlier purchase. The purchase
 * and restore buttons both set IsPurchasing. The error callback clears it and shows a failure
 * dialog, and a 300-second timer does the same if the store never answers. OnPurchaseDone records
 * success in dataBundle.ResultInt and StaticConfig.IsPaidUser, then returns the result if this
 * screen is still active. Return is blocked while a purchase runs; otherwise it reports 1 or 0 to
 * the calling screen.
 */
using System;
using PowerUI;
using PowerUI.Examples;
using UnityEngine.SceneManagement;

using MelbeRel.Mobile.Model;
using MelbeRel.Mobile.DB;
using MelbeRel.Mobile.Utilities;

using MelbeRel.Common;
using Melberel.Mobile.Logic;
using Melberel.Mobile.Util;

public class ScreenPurchase : ScreenBase {
    
    private const string TAG = "ScreenPurchase";
    private const int MaxMillisecondsShowProgress = 300000; // 300 seconds
    
    /// <summary>
    /// IsPurchasing blocks Return and decides whether the timeout shows a dialog. IsPurchaseDone
    /// decides the ResultInt that Return reports.
    /// </summary>
    private bool isPurchasing = false;
    private bool isPurchaseDone = false;
    
    public ScreenPurchase(string elementId, ScreenPage parent): base(elementId, parent){
        currentScreen = ScreenPage.Purchase;
    }
    
    public bool IsPurchasing {
        get {
            return isPurchasing;
        }
        set {
            isPurchasing = value;
        }   
    }
    
    public bool IsPurchaseDone {
        get {
            return isPurchaseDone;
        }
        set {
            isPurchaseDone = value;
        }   
    }
    
    public static ScreenPurchase Instance {
        get { 
            return (ScreenPurchase)ScreenBase.Controls[ScreenPage.Purchase];
        }
    }

    public override void SetEventHandlers(){
        
        if(isDebugging)
            LogUtil.D(TAG, "SetEventHandlers() entered.");
        
        Element elemReturn = HtmlElement.getElementByAttribute("id", "PurchaseReturnToParent");
        if(elemReturn != null) elemReturn.OnClick += OnClickReturn;
        
        elemReturn = HtmlElement.getElementByAttribute("id", "PurchaseOne");
        if(elemReturn != null) elemReturn.OnClick += OnClickPurchaseOne;
        
        elemReturn = HtmlElement.getElementByAttribute("id", "PurchaseRestore");
        if(elemReturn != null) elemReturn.OnClick += OnClickPurchaseRestore;
    }
    
    private void OnClickPurchaseRestore(UIEvent uiEvent){
        IsPurchasing = true;
        AppStore.Restore(OnPurchaseDone, delegate(string error) { IsPurchasing = false; ToolbarRoot.Instance.PopAlertDialog(UI.Variables["FriendlyHint"], UI.Variables["PurchaseFailed"], null, new string[]{ UI.Variables["Ensure"]}, null, true); });
    }
    
    private void OnClickPurchaseOne(UIEvent uiEvent){
        IsPurchasing = true;
        AppStore.Purchase(AppStore.FullVersionProduct, OnPurchaseDone, delegate(string error) { IsPurchasing = false; ToolbarRoot.Instance.PopAlertDialog(UI.Variables["FriendlyHint"], UI.Variables["PurchaseFailed"], null, new string[]{ UI.Variables["Ensure"]}, null, true); });
    }

    
    /// <summary>
    /// Both flags are cleared on every start. When the timer fires, it does nothing unless a
    /// purchase or restore is still waiting for an answer.
    /// </summary>
    public override void OnStartScreen(ScreenBundle bundle){
        IsPurchasing = false;
        IsPurchaseDone = false;
        
        ToolbarRoot.Instance.StartTimer(MaxMillisecondsShowProgress, delegate(object sender, System.Timers.ElapsedEventArgs e) {
            Loom.QueueOnMainThread(delegate() {
                ToolbarRoot.Instance.StopTimer();
                if (!IsPurchasing){
                    return;
                }
                
                ToolbarRoot.Instance.PopAlertDialog(UI.Variables["FriendlyHint"], UI.Variables["PurchaseFailed"], null, new string[]{
                    UI.Variables["Ensure"]}, null, true);
                
                IsPurchasing = false;
            });
        });
    }
    
    
    
    public override void OnClickReturn(UIEvent uiEvent){
        if(IsPurchasing){
            ToolbarRoot.Instance.ToastMessageShow(UI.Variables["PleaseWait"]);
            return;
        }
        
        BaseUI.SwitchLoadingMsgBoxDialog(false);
        // Reports 1 only if a purchase or restore finished while this screen was open; otherwise
        // it reports 0.
        dataBundle.ResultInt = IsPurchaseDone ? 1 : 0;
        base.OnClickReturn(uiEvent);
    }
    
    
    #region Make Purchase Commumication;
    /// <summary>
    /// The flags and IsPaidUser are updated even when another screen is active, so a later Return
    /// still reports 1. SetScreenResult is queued onto the main thread through Loom.
    /// </summary>
    public void OnPurchaseDone(){
        BaseUI.SwitchLoadingMsgBoxDialog(false);
        dataBundle.ResultInt = 1;
        
        IsPurchaseDone = true;
        IsPurchasing = false;
        StaticConfig.IsPaidUser = true;
        
        if(ScreenBase.ActiveScreen != ScreenPage.Purchase){
            return;
        }
        
        Loom.QueueOnMainThread(delegate() {
            SetScreenResult(dataBundle);
        });
    }
    #endregion;
}

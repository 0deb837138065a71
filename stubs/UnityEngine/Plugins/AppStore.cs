// Stand-in for the app store's in-app purchase plug-in (Google Play billing / Apple StoreKit) behind ScreenPurchase.
// It charges nobody: a purchase or a restore always answers "not paid", unless a test itself calls SetPaidForTest(true).
using System;

public static class AppStore
{
    public const string FullVersionProduct = "melberel.fullversion";

    private static bool paidForTest;

    /// <summary>Test-only: makes the store answer paid (nothing in the game or the Player calls it).</summary>
    public static void SetPaidForTest(bool paid)
    {
        paidForTest = paid;
    }

    /// <summary>Buys a product: onPaid when paid, else onFailed with the store's reason.</summary>
    public static void Purchase(string productId, Action onPaid, Action<string> onFailed)
    {
        Console.WriteLine("[AppStore] purchase " + productId + ": " + (paidForTest ? "paid" : "not paid"));
        Answer(onPaid, onFailed, "The store did not charge the purchase of " + productId + ".");
    }

    /// <summary>Restores earlier purchases: onPaid when the user bought the full version before, else onFailed.</summary>
    public static void Restore(Action onPaid, Action<string> onFailed)
    {
        Console.WriteLine("[AppStore] restore: " + (paidForTest ? "paid" : "nothing to restore"));
        Answer(onPaid, onFailed, "No earlier purchase to restore.");
    }

    private static void Answer(Action onPaid, Action<string> onFailed, string reason)
    {
        if (paidForTest)
        {
            if (onPaid != null) onPaid();
        }
        else if (onFailed != null)
        {
            onFailed(reason);
        }
    }
}

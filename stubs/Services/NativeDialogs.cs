// Stand-in for the native dialogs (Mobile Native Dialog MobileNativeDialog, MobileNativeMessage): a shown dialog prints itself and waits until the host answers it through NativeDialogHost, which raises its OnComplete.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum MNDialogResult
{
    YES,
    NO
}

public class MobileNativeDialog
{
    public event Action<MNDialogResult> OnComplete;

    public MobileNativeDialog(string title, string message, string yes, string no)
    {
        NativeDialogHost.Open(title, message, "[" + yes + "] [" + no + "]", _yes =>
        {
            if (OnComplete != null)
            {
                OnComplete(_yes ? MNDialogResult.YES : MNDialogResult.NO);
            }
        });
    }
}

public class MobileNativeMessage
{
    public event Action OnComplete;

    public MobileNativeMessage(string title, string message, string ok)
    {
        NativeDialogHost.Open(title, message, "[" + ok + "]", _yes =>
        {
            if (OnComplete != null)
            {
                OnComplete();
            }
        });
    }
}

// The host's side of the dialogs (the start's typed command, a test's call). Dialogs queue up in
// the order shown; the first one is open. An engine reset drops them.
public static class NativeDialogHost
{
    private class Shown
    {
        public string text;
        public Action<bool> answer;
    }

    private static readonly List<Shown> open = new List<Shown>();
    private static GameObject marker;

    // Title and message of the open dialog, null when none.
    public static string Pending
    {
        get
        {
            DropIfReset();
            return open.Count == 0 ? null : open[0].text;
        }
    }

    // Answers the open dialog (yes or no; a message closes on either) and raises its OnComplete.
    public static void Answer(bool yes)
    {
        DropIfReset();
        if (open.Count == 0)
        {
            Debug.Log("Dialog: none open");
            return;
        }
        Shown _d = open[0];
        open.RemoveAt(0);
        Debug.Log("Dialog answered " + (yes ? "yes" : "no") + ": " + _d.text);
        _d.answer(yes);
    }

    internal static void Open(string title, string message, string buttons, Action<bool> answer)
    {
        DropIfReset();
        if (marker == null)
        {
            marker = new GameObject("NativeDialogs");
        }
        Shown _d = new Shown { text = title + ": " + message, answer = answer };
        open.Add(_d);
        Debug.Log("Dialog shown: " + _d.text + " " + buttons);
    }

    private static void DropIfReset()
    {
        if (marker == null)
        {
            open.Clear();
        }
    }
}

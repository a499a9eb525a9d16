/*
 * Gives modal dialogs a static Notify logger, recreated by each Awake.
 */
using UnityEngine;

public class UIModalDlg : MonoBehaviour {

    private GameObject alphaBGforModalDialogs;
    protected static Notify notify;
    protected virtual void Awake () {
        notify	=	new Notify(GetType().Name);
    }
}

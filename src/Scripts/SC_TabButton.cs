/*
 * Binds a shop tab to its page. Init shows the tab name and passes each click to the callback with
 * this button. SetTabOn shows or hides the page transform given to Init, so Init has to run before
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A shop tab: its button opens its page.
/// </summary>
public class SC_TabButton : MonoBehaviour
{
    [SerializeField] private Text txt_tab_name;
    private Transform t_content_tab;

    public void Init(SO_Shop.CL_TabButton _tab, bool _b_is_on, System.Action<SC_TabButton> _on_click, Transform _t_content_tab)
    {
        t_content_tab = _t_content_tab;
        txt_tab_name.text = _tab.s_tab_name;
        GetComponent<Button>().onClick.AddListener(() => _on_click(this));
        SetTabOn(_b_is_on);
    }

    public void SetTabOn(bool _b)
    {
        t_content_tab.gameObject.SetActive(_b);
    }
}

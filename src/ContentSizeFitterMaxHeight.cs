/*
 * Unity component that lets a ContentSizeFitter grow an element to its preferred height only up to
 * maxHeight. Each LateUpdate compares the layout's preferred height with maxHeight. At or below
 * the limit the fitter uses PreferredSize; above it the fitter is set to Unconstrained and the
 * RectTransform height is pinned to maxHeight. ExecuteAlways and OnValidate make this run in the
 * editor too.
 */
using UnityEngine.UI;
using UnityEngine;

[ExecuteAlways]
[RequireComponent(typeof(ContentSizeFitter))]
public class ContentSizeFitterMaxHeight : MonoBehaviour
{
    public float maxHeight;

    private ContentSizeFitter _fitter;
    private ILayoutElement _layout;
    private RectTransform _rtfm;

    void OnEnable()
    {
        _rtfm = (RectTransform)transform;
        _fitter = GetComponent<ContentSizeFitter>();
        // A VerticalLayoutGroup is preferred as the height source; otherwise any ILayoutElement on
        // the same object is used.
        _layout = GetComponent<VerticalLayoutGroup>() ?? GetComponent<ILayoutElement>();
    }

    private void LateUpdate()
    {
        _fitter.verticalFit = _layout.preferredHeight > maxHeight
            ? ContentSizeFitter.FitMode.Unconstrained
            : ContentSizeFitter.FitMode.PreferredSize;

        // Example: a maxHeight of 300 with a preferred height of 420 fixes the height at 300,
        // while a preferred height of 250 lets the fitter size it to 250.
        if (_layout.preferredHeight > maxHeight)
        {
            _fitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
            _rtfm.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, maxHeight);
        }
        else
        {
            _fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        }
    }

    private void OnValidate()
    {
        // Re-caches the references whenever values change in the inspector, so LateUpdate has them
        // set.
        OnEnable();
    }
}

/*
 * Shows a localized tutorial message in a speech cloud at a chosen anchor, scales the cloud in,
 * then types the text out one character at a time. Show sets up the text and anchor. Update then
 * runs a small state machine: Scaling for SCALE_TIME seconds, then WrittingText until every
 * character is visible, then None. The cloud height is measured from the laid-out text once per
 * Show, on the first render after initialize, because the text's rect height is only correct after
 * layout.
 */
using System.Collections;
using System.Globalization;
using Assets.Scripts.Services;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Scripts.UI.Tutorial {
  public class TutorialPopupTextBehaviour : MonoBehaviour
  {
    /// <summary>
    /// Extra height in pixels added to the text's rect height when sizing the cloud.
    /// </summary>
    private const int POPUP_CLOUD_BORDER_OFFSET     = 50;
    private const float SCALE_TIME                  = 0.5f;
    private const float SHOWING_CHAR_TIME           = 0.01f;

    private ETutorialPopupTextState _state;

    private float _timer;
    private int _caret;
    private string _text;
    private bool _canUpdateCloudSize;
    private bool _updatedCloudSize;

    public Text PopupText;
    public GameObject TapToSceen;
    public GameObject ClosePopupButton;
    public GameObject SpeakerPanel;
    public Transform ScalingCore;
    public RectTransform PopupTextCloud;
    public AnimationCurve ScaleCurve;

    private bool _showTapToScreen;

    private LocalizationService         _localizationService;

    [Inject]
    public void Inject(LocalizationService localizationService) {
      _localizationService = localizationService;
    }

    /// <summary>
    /// If the anchor string is non-empty but has fewer than two space-separated parts, the anchor
    /// from the previous Show is kept. An empty string centers the popup.
    /// </summary>
    public void Show(string textId, string textAnchor = "", bool showTapToScreen = false) {
      _showTapToScreen = showTapToScreen;
      
      gameObject.SetActive(true);
      TapToSceen.SetActive(false);
      initialize(textId);

      if (!string.IsNullOrEmpty(textAnchor)) {
        var anchorPosition = parseAnchor(textAnchor);
        if (anchorPosition.HasValue) {
          setAnchor(anchorPosition.Value);
        }
      } else {
        setAnchor(new Vector2(0.5f, 0.5f));
      }
    }
    
    /// <summary>
    /// Expects normalized "x y" with y measured from the top. For example, "0.2 0.1" becomes (0.2,
    /// 0.9). A part that fails to parse becomes 0.
    /// </summary>
    private Vector2? parseAnchor(string text) {
      var parts = text.Split(' ');
      if (parts.Length >= 2) {
        float x, y;
        float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x);
        float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y);
        return new Vector2(x, 1f - y);
      }
      return null;
    }
    
    private void setAnchor(Vector2 anchor) {
      RectTransform rt = gameObject.GetComponent<RectTransform>();
      rt.anchorMin = anchor;
      rt.anchorMax = anchor;
      // Using the anchor as the pivot puts the matching point of the popup on the anchor, so a
      // corner anchor keeps the popup inside its parent.
      rt.pivot = anchor;
      rt.anchoredPosition = Vector2.zero;
    }

    public void Hide() {
      gameObject.SetActive(false);
    }

    /// <summary>
    /// Also true while scaling, not only while characters are being typed.
    /// </summary>
    public bool HasWrittingText() {
      return (_state != ETutorialPopupTextState.None);
    }

    private void initialize(string textId) {
      _text = _localizationService.Localize(textId);
      // Fills the label with the whole text in a fully transparent color, so layout already sizes
      // it for the final text before typing starts.
      PopupText.text = "<color=#00000000>" + _text + "</color>";
      ScalingCore.localScale = ScaleCurve.Evaluate(0.0f) * Vector3.one;
      _canUpdateCloudSize = true;
      _updatedCloudSize = false;
      startScaling();
    }
    
    /// <summary>
    /// Waits until the end of the frame so layout has run before the cloud is measured.
    /// </summary>
    private IEnumerator initPopup(string textId) {
      _text = _localizationService.Localize(textId);

      PopupText.text = _text;
      ScalingCore.localScale = ScaleCurve.Evaluate(0.0f) * Vector3.one;

      // let everything update
      yield return new WaitForEndOfFrame();

      updateCloudSize();
      startScaling();
    }

    /// <summary>
    /// The two flags limit the cloud measurement to one run per initialize, after layout has
    /// produced the text height.
    /// </summary>
    private void OnRenderObject() {
      if (_canUpdateCloudSize && !_updatedCloudSize) {
        _updatedCloudSize = true;
        updateCloudSize();
      }
    }

    private void updateCloudSize() {
      var cloudSize = PopupTextCloud.sizeDelta;
      cloudSize.y = PopupText.rectTransform.rect.height + POPUP_CLOUD_BORDER_OFFSET;
      PopupTextCloud.sizeDelta = cloudSize;
    }

    private void startScaling() {
      _timer = 0.0f;
      _state = ETutorialPopupTextState.Scaling;
    }

    private void startWriteText() {
      _caret = 0;
      _timer = 0.0f;
      _state = ETutorialPopupTextState.WrittingText;
    }

    private void Update() {
      switch (_state) {
        case ETutorialPopupTextState.Scaling:
          updateScalePopup();
          break;
        case ETutorialPopupTextState.WrittingText:
          updateWriteText();
          break;
      }
    }

    private void updateScalePopup() {
      // Uses unscaled time so the animation still plays while the game's time scale is zero.
      _timer += Time.unscaledDeltaTime;
      if (_timer < SCALE_TIME) {
        var scale = ScaleCurve.Evaluate(_timer / SCALE_TIME);
        ScalingCore.localScale = scale * Vector3.one;
      } else {
        startWriteText();
      }
    }

    private void updateWriteText() {
      _timer += Time.unscaledDeltaTime;
      // The timer resets on each reveal, so at most one character appears per frame. At 60 fps
      // that is about 60 characters per second.
      if (_timer > SHOWING_CHAR_TIME) {
        _timer = 0.0f;
        // For "Hi", the first tick shows "H" with "i" transparent and the second tick shows "Hi",
        // then the state goes to None. Empty text finishes on the first tick.
        var typed = Mathf.Min(_caret + 1, _text.Length);
        PopupText.text = _text.Substring(0, typed) + "<color=#00000000>" +
                               _text.Substring(typed) + "</color>";
        ++_caret;
        if (_caret >= _text.Length) {
          _state = ETutorialPopupTextState.None;
          if ( _showTapToScreen )
            TapToSceen.SetActive(true);
        }
      }      
    }

    private enum ETutorialPopupTextState {
      None,
      Scaling,
      WrittingText
    }
  }
}

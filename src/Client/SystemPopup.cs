/*
 * A single reusable dialog component with an optional header, message, text input and confirm and
 * cancel buttons. Hide deactivates the object and every part, and each Set method turns its own
 * part back on and sets its text. A caller therefore sets only the parts it needs before calling
 * Show. While enabled, button clicks are forwarded to the two Action properties.
 */
using System;
using SongsOfConquest.Client.UI;
using UnityEngine;

namespace SongsOfConquest.Client
{
  public class SystemPopup : MonoBehaviour, ISystemPopup
  {
    [SerializeField]
    private UITextMesh _headerText = null;

    [SerializeField]
    private UITextMesh _messageText = null;

    [SerializeField]
    private UITextMeshInputField _inputField = null;

    [SerializeField]
    private UIButton _confirmButton = null;

    [SerializeField]
    private UIButton _cancelButton = null;
   
    /// <summary>
    /// Assigned by the owner; either may be null, since the clicks invoke them null-conditionally.
    /// </summary>
    public Action OnConfirmButtonClicked { get; set; }
    public Action OnCancelButtonClicked { get; set; }

    // Lifecycle
    private void Awake() => Hide();

    private void OnEnable()
    {
      // The lambdas read the property at click time, so handlers assigned after OnEnable still
      // receive clicks.
      _confirmButton.OnClicked += () => OnConfirmButtonClicked?.Invoke();
      _cancelButton.OnClicked += () => OnCancelButtonClicked?.Invoke();
    }

    private void OnDisable()
    {
      // The lambdas above are not stored, so they are cleared by assigning null. This also drops
      // any other handler on these buttons, and it keeps a re-enable from adding a second
      // forwarding lambda.
      _confirmButton.OnClicked = null;
      _cancelButton.OnClicked = null;
    }
    
    // Interface
    public void Show()
    {
      gameObject.SetActive(true);
      // Input focus is given only when SetInputField has been called since the last Hide.
      if (_inputField.Active)
      {
        _inputField.ActivateInputField();
      }
    }


    /// <summary>
    /// Resets every part so text and buttons from one popup do not appear in the next.
    /// </summary>
    public void Hide()
    {
      gameObject.SetActive(false);
      _headerText.Active = false;
      _messageText.Active = false;
      _confirmButton.Active = false;
      _cancelButton.Active = false;
      _inputField.Active = false;
    }

    public void SetCancelButton(string text)
    {
      _cancelButton.Active = true;
      _cancelButton.Text = text;
    }

    public void SetConfirmButton(string text)
    {
      _confirmButton.Active = true;
      _confirmButton.Text = text;
    }

    public void SetHeader(string text)
    {
      _headerText.Active = true;
      _headerText.Text = text;
    }

    public void SetMessage(string text)
    {
      _messageText.Active = true;
      _messageText.Text = text;
    }

    /// <summary>
    /// With the default argument the field is emptied, so text typed for an earlier popup is not
    /// shown again.
    /// </summary>
    public void SetInputField(string text = "")
    {
      _inputField.Active = true;
      _inputField.InputFieldValue = text;
    }
    
    public string  GetInputFieldValue() => _inputField.InputFieldValue;
  }
}

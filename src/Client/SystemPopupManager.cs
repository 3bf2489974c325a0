/*
 * Shows one system popup at a time and reports the answer through an Async<AsyncResponse>. Each
 * Ask or Show method claims the single popup slot, shows the canvas, blocker and the needed popup
 * parts, registers input callbacks and returns a new pending async. Confirm or cancel, from a
 * button, the blocker or input, hides everything, unregisters input and completes that async. A
 * call made while a popup is open gets an already completed failure instead.
 */
using System;
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Client
{
  public class SystemPopupManager : ISystemPopups, IDisposable
  {
    private readonly ISystemPopupCanvas _canvas = null;    
    private readonly ISystemPopupBlocker _blocker = null;
    private readonly ISystemPopup _popup = null;
    private readonly InputManagement.IInputManager _inputManager = null;

    /// <summary>
    /// Set when a popup claims the slot and cleared in TryCompleteAsync.
    /// </summary>
    private bool _isShowingPopup = false;
    /// <summary>
    /// Result of the latest popup; it stays set after completion until the next popup replaces it.
    /// </summary>
    private Async<AsyncResponse> _async = null;
    
    // Lifecycle
    public SystemPopupManager(ISystemPopupCanvas canvas, ISystemPopupBlocker blocker, ISystemPopup popup, InputManagement.IInputManager inputManager)
    {
      _canvas = canvas;
      _blocker = blocker;
      _popup = popup;
      _inputManager = inputManager;
      
      // Clicking the blocker outside the popup counts as cancel.
      _blocker.OnBlockerClicked += HandleCancel;
      _popup.OnConfirmButtonClicked += HandleConfirm;
      _popup.OnCancelButtonClicked += HandleCancel;
    }

    private bool IsAlreadyShowingPopup(out Async<AsyncResponse> response)
    {
      // Success is true when the slot was free, and the slot is marked taken either way. On a
      // first call the flag is false, so Success is true, the method returns false and the caller
      // proceeds. On a second call before an answer, Success is false and the caller returns this
      // failure.
      response = Async<AsyncResponse>.MakePrecompleted(new AsyncResponse(!_isShowingPopup, "Popup already in use"));
      _isShowingPopup = true;

      return !response.Result.Success;
    }

    // Interface - input
    public Async<AsyncResponse> AskForInput(string message, string positiveButton, string negativeButton) =>
      AskForInput(string.Empty, message, positiveButton, negativeButton);
    
    public Async<AsyncResponse> AskForInput(string header, string message, string positiveButton, string negativeButton)
    {
      if (IsAlreadyShowingPopup(out var response)) 
        return response;
      
      _canvas.Show();
      _blocker.Show();

      // Empty text is skipped, so the part Hide turned off stays hidden.
      if(!String.IsNullOrEmpty(header))
        _popup.SetHeader(header);
      
      if(!String.IsNullOrEmpty(message))
        _popup.SetMessage(message);
      
      // Only the input popup also treats ExitMenu as cancel, and it always listens at the Popup
      // level.
      _inputManager.AddInputCallback(InputManagement.InputLevel.Popup, InputActions.UI.ExitMenu, HandleCancel);
      _inputManager.AddInputCallback(InputManagement.InputLevel.Popup, InputActions.UI.Cancel, HandleCancel);
      _inputManager.AddInputCallback(InputManagement.InputLevel.Popup, InputActions.UI.Confirm, HandleConfirm);
      
      // Clears the field so each input popup starts empty.
      _popup.SetInputField();
      _popup.SetConfirmButton(positiveButton);
      _popup.SetCancelButton(negativeButton);
      _popup.Show();

      _async = new Async<AsyncResponse>();
      return _async;
    }

    // Interface - question
    public Async<AsyncResponse> AskQuestion(string message, string confirmButton, string cancelButton) =>
      AskQuestion(string.Empty, message, confirmButton, cancelButton);
    
    public Async<AsyncResponse> AskQuestion(string message, string confirmButton, string cancelButton, InputManagement.InputLevel inputLevel) =>
      AskQuestion(string.Empty, message, confirmButton, cancelButton, inputLevel);

    public Async<AsyncResponse> AskQuestion(string header, string message, string confirmButton, string cancelButton) =>
      AskQuestion(header, message, confirmButton, cancelButton, InputManagement.InputLevel.Popup);

    /// <summary>
    /// Like AskForInput, but without an input field or an ExitMenu callback, and listening at the
    /// given input level.
    /// </summary>
    private Async<AsyncResponse> AskQuestion(string header, string message, string confirmButton, string cancelButton, InputManagement.InputLevel inputLevel)
    {
      if (IsAlreadyShowingPopup(out var response)) 
        return response;
      
      _canvas.Show();
      _blocker.Show();
      
      if(!String.IsNullOrEmpty(header))
        _popup.SetHeader(header); 
      
      if(!String.IsNullOrEmpty(message))
        _popup.SetMessage(message);
      
      _inputManager.AddInputCallback(inputLevel, InputActions.UI.Cancel, HandleCancel);
      _inputManager.AddInputCallback(inputLevel, InputActions.UI.Confirm, HandleConfirm);
      
      _popup.SetConfirmButton(confirmButton);
      _popup.SetCancelButton(cancelButton);
      _popup.Show();
        
      _async = new Async<AsyncResponse>();
      return _async;
    }

    // Interface - message
    public Async<AsyncResponse> ShowMessage(string message, string confirmButton) =>
      ShowMessage(string.Empty, message, confirmButton);

    public Async<AsyncResponse> ShowMessage(string header, string message, string confirmButton)
    {
      if (IsAlreadyShowingPopup(out var response)) 
        return response;
      
      _canvas.Show();
      _blocker.Show();

      if(!String.IsNullOrEmpty(header))
        _popup.SetHeader(header);

      if(!String.IsNullOrEmpty(message))
        _popup.SetMessage(message);
      
      // Both Cancel and Confirm input count as success, and no cancel button is shown.
      _inputManager.AddInputCallback(InputManagement.InputLevel.Popup, InputActions.UI.Cancel, HandleConfirm);
      _inputManager.AddInputCallback(InputManagement.InputLevel.Popup, InputActions.UI.Confirm, HandleConfirm);
      
      _popup.SetConfirmButton(confirmButton);
      _popup.Show();

      _async = new Async<AsyncResponse>();
      return _async;
    }

    // Helpers - handlers
    private void HandleConfirm() => TryCompleteAsync(true);

    private void HandleCancel() => TryCompleteAsync(false);

    /// <summary>
    /// Frees the slot before completing, so code run on completion can open the next popup. The
    /// popup hides at once, while the canvas hides only after the blocker's hide has finished.
    /// </summary>
    private void TryCompleteAsync(bool wasSuccess)
    {
      _isShowingPopup = false;
      
      _blocker.Hide().Wait(() =>
      {
        _canvas.Hide();    
      });
      _popup.Hide();
      _inputManager?.Unregister(this);
      
      // Whatever the popup kind, the response carries the input field's current text; _async is
      // null only before the first popup.
      if (_async != null)
      {
        _async.Complete(new AsyncResponse(wasSuccess, _popup.GetInputFieldValue()));
      }
    }
    
    // Helpers - IDisposable
    public void Dispose()
    {
      // Clears the delegates the constructor subscribed to by assigning null, which also drops any
      // other handlers on them.
      _blocker.OnBlockerClicked = null;
      _popup.OnConfirmButtonClicked = null;
      _popup.OnCancelButtonClicked = null;
    }

    /// <summary>
    /// Injected into fields rather than the constructor; these two are used only by the timeout
    /// overload below.
    /// </summary>
    [Zenject.Inject] private IAsyncTaskProcessor _taskProcessor = null;
    [Zenject.Inject] private ITime _time = null;

    /// <summary>
    /// With timeoutSeconds 10, an answer at 4 seconds completes the question and the later check
    /// does nothing; with no answer by 10 seconds, HandleCancel completes it with Success false.
    /// </summary>
    public Async<AsyncResponse> AskQuestion(string header, string message, string confirmButton, string cancelButton, float timeoutSeconds, InputManagement.InputLevel inputLevel)
    {
      var question = AskQuestion(header, message, confirmButton, cancelButton, inputLevel);
      // A popup already in use answers at once; otherwise the question is declined when the time
      // runs out, unless it was answered (or replaced by a later popup) before that.
      if (!question.IsCompleted)
      {
        _taskProcessor.Delay(timeoutSeconds, _time).Wait(() =>
        {
          if (_async == question && !question.IsCompleted)
            HandleCancel();
        });
      }

      return question;
    }
  }
}

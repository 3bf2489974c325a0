/*
 * Clickable blocker reporting clicks by callback; Show is synchronous, while Hide returns an
 * Async.
 */
using System;
using Fennelia.Utilities;

namespace SongsOfConquest.Client
{
    public interface ISystemPopupBlocker
    {
        Action OnBlockerClicked { get; set; }
        void Show();
        Async Hide();
    }
}

/*
 * Serialized scene references for one list entry row: its label, its content area, the remove,
 * move and expand controls, and the clipboard buttons. These are set in the Unity inspector.
 */
using System;
using System.Linq;
using SongsOfConquest.Client.Menu.Tooltip;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.UI
{
    [Serializable]
    public class UIListViewEntrySettings
    {
        public UITextMesh InformationText;
        public UITransform ContentParent;
        public UIButton RemoveButton;
        public UIButton MoveUpButton;
        public UIButton MoveDownButton;
        public UIButton ExpandButton;
        public UIImage ExpandedImage;
        public UIImage NotExpandedImage;

        [Header("Copy to/from clipboard settings")]
        public UIButton CopyToClipboardButton;
        public UIButton PasteFromClipboardButton;

    }
}

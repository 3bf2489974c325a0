/*
 * Lists cursor shapes by number, counting from Default at 0.
 */
namespace SongsOfConquest.Client.View.Menu.Cursor
{
    public enum CursorType
    {
        Default,
        Move,
        MeleeAttack,
        RangedAttackNormal,
        RangedAttackHalf,
        RangedAttackDouble,
        Spells,
        Interact,
        Wait,
        CannotMove,
        CannotInteract,

        /// <summary>
        /// Counting already reaches 11 here, so the pin changes nothing now; it fixes the editor
        /// cursors at 11 to 14.
        /// </summary>
        LevelEditorDraw = 11,
        LevelEditorErase,
        LevelEditorPick,
        LevelEditorRefresh,

        Trade = 15,
        Unknown,
        Pillage,
        Repair,

        CannotAttack,
        PurchaseTroops,
        Claim,
        Locked,

        /// <summary>
        /// Unset sits at 255, apart from the counted range; Battle aliases MeleeAttack, value 2.
        /// </summary>
        Unset = 255,
        Battle = MeleeAttack,
    }
}

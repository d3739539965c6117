/*
 * Icons a dialog can show; StandardDialog maps each one to a system icon.
 */
namespace Sollavo.UI.Wpf.UI
{
    public enum SollavoDialogIcons
    {
        Information,
        Exclamation,
        Warning
    }
}

/*
 * Declares no members and no base type; nothing to configure here.
 */
namespace WinModels
{
    public class PlayListItem
    {
    }
}

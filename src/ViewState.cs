/*
 * Initial or project-selected screen state, held in the creator view's State property.
 */
namespace Tortalia.EasyDatabaseCreatorLogic
{
    public enum ViewState
    {
        Initial,
        ProjectSelected,

    }
}

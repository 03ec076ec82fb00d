/*
 * Message box answers, returned by the creator view's yes/no prompts.
 */
namespace Tortalia.EasyDatabaseCreatorLogic.Models
{
    public enum UserChoice
    {
        None = 0,
        OK = 1,
        Cancel= 2,
        Abort = 3, 
        Retry = 4,
        Ignore = 5,
        Yes = 6,
        No = 7
    }
}

/*
 * Lists the seven categories a chat message can be tagged with.
 */
namespace Tempest.Client
{
    public enum ChatMessageType
    {
        Mine,
        Global,
        Lobby,
        Private,
        Game,
        Server,
        System
    }
}

/*
 * Takes everything from PlayerProfileSocialFacebookList and adds no members of its own.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class LobbyPlayerList : PlayerProfileSocialFacebookList
    {
    }
}

// Stand-in for the client portal's onboarding check (the portal server is not here).
namespace DRAVABEX.Applications.Global.Portal.PortalZuordnung
{
    public static class Onboarding
    {
        public static bool CheckIsOnBoardedAfterPortalConnection()
        {
            return EnvSwitch.Get("ELROVIA_PORTAL_ONBOARDED");
        }
    }
}

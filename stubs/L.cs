// Stand-in for the hidden licence component (L / LSE). It always refuses: Stat() answers
// Unlicensed and the subscription check is always false. It is never to be made to pass.
namespace Garrivo.Reporting.Business
{
    public enum LSE
    {
        Unlicensed,
        Evaluation,
        Commercial
    }

    public static class L
    {
        public static LSE Stat()
        {
            return LSE.Unlicensed;
        }

        public static bool SubscriptionAndLessThan30DaysAfterExpire()
        {
            return false;
        }
    }
}

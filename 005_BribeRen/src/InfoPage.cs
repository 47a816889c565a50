/*
 * Names the three informational pages the application can show.
 */
namespace BribeRen
{
    public enum InfoPage
    {
        TermsOfUse,
        PrivacyNote,
        Imprint
    }
}

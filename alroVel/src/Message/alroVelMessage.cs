/*
 * Immutable user message with a level, text and optional link. The constructor is private, so
 * instances come from Create, which leaves Link null, or from CreateWithLink.
 */
namespace alroVel.Message
{
    /// <summary>
    /// A message for the user, optionally with a link to more information.
    /// </summary>
    public class alroVelMessage
    {
        private alroVelMessage(alroVelMessageLevel level, string text, string link)
        {
            Level = level;
            Text = text;
            Link = link;
        }

        public alroVelMessageLevel Level { get; }
        public string Text { get; }
        public string Link { get; }

        public static alroVelMessage Create(alroVelMessageLevel level, string text)
        {
            return new alroVelMessage(level, text, null);
        }

        /// <summary>
        /// Neither factory checks its arguments; null text or link is stored as given.
        /// </summary>
        public static alroVelMessage CreateWithLink(alroVelMessageLevel level, string text, string link)
        {
            return new alroVelMessage(level, text, link);
        }
    }
}

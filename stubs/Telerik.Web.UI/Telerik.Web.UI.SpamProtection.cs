// Stand-in for the host: Telerik.Web.UI.SpamProtection (SpamProtector).
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI.SpamProtection
{
    /// <summary>
    /// A validator that keeps automated posts out of a form. Each rendering asks a small sum
    /// ("What is 3 plus 4?"); the answer is kept in the server cache under a new challenge id, and
    /// the id with the rendering time goes into control state. On postback the form is valid only
    /// if the visitor's answer matches the challenge it was given (each challenge can be answered
    /// once) and the form was not posted back faster than a person can fill it in. It takes part
    /// in page validation like any validator, including validation groups.
    /// </summary>
    public class SpamProtector : BaseValidator
    {
        private const string CacheKeyPrefix = "Telerik.Web.UI.SpamProtection.SpamProtector:";
        private static readonly TimeSpan ChallengeLifetime = TimeSpan.FromMinutes(20);
        private static readonly TimeSpan MinimumFillTime = TimeSpan.FromSeconds(2);

        private bool hasChallenge;
        private bool? result;
        private string question;
        private string newChallengeId;
        private DateTime newRenderedAt;

        public SpamProtector()
        {
            this.EnableClientScript = false;
            this.ErrorMessage = "The answer to the question is not correct.";
        }

        /// <summary>Id of the challenge the current postback answers (the one rendered last time).</summary>
        public string CaptchPrevGuidInternal { get; set; }

        /// <summary>UTC time the answered challenge was rendered.</summary>
        public DateTime AutoBotRenderedAtInternal { get; set; }

        /// <summary>
        /// Takes <see cref="CaptchPrevGuidInternal"/> and <see cref="AutoBotRenderedAtInternal"/> as
        /// the challenge this postback answers. Called when the control state is loaded, and by
        /// pages that hand the values of a replaced protector over to a new one.
        /// </summary>
        public void InitilizeSpamProtectorPropertiesInternal()
        {
            this.hasChallenge = !String.IsNullOrEmpty(this.CaptchPrevGuidInternal);
            this.result = null;
        }

        private string AnswerFieldName
        {
            get { return this.UniqueID + "$answer"; }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (this.Page != null)
            {
                this.Page.RegisterRequiresControlState(this);
            }
        }

        protected override void LoadControlState(object savedState)
        {
            object[] state = savedState as object[];
            if (state != null)
            {
                this.CaptchPrevGuidInternal = (string)state[0];
                this.AutoBotRenderedAtInternal = (DateTime)state[1];
                this.InitilizeSpamProtectorPropertiesInternal();
            }
        }

        protected override object SaveControlState()
        {
            if (this.newChallengeId != null)
            {
                return new object[] { this.newChallengeId, this.newRenderedAt };
            }
            if (this.hasChallenge)
            {
                // Not rendered this time: the unanswered challenge stays the current one.
                return new object[] { this.CaptchPrevGuidInternal, this.AutoBotRenderedAtInternal };
            }
            return null;
        }

        /// <summary>No control to validate is needed: the protector validates its own field.</summary>
        protected override bool ControlPropertiesValid()
        {
            return true;
        }

        protected override bool EvaluateIsValid()
        {
            if (!this.result.HasValue)
            {
                bool valid = false;
                if (this.hasChallenge && this.Page != null)
                {
                    string expected = HttpRuntime.Cache.Remove(CacheKeyPrefix + this.CaptchPrevGuidInternal) as string;
                    string answer = this.Page.Request.Form[this.AnswerFieldName];
                    bool humanSpeed = DateTime.UtcNow - this.AutoBotRenderedAtInternal >= MinimumFillTime;
                    valid = expected != null && answer != null && answer.Trim() == expected && humanSpeed;
                }
                this.result = valid;
            }
            return this.result.Value;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (this.Visible)
            {
                this.CreateChallenge();
            }
        }

        private void CreateChallenge()
        {
            int first = NextDigit();
            int second = NextDigit();
            this.question = String.Format(CultureInfo.InvariantCulture, "What is {0} plus {1}?", first, second);
            this.newChallengeId = Guid.NewGuid().ToString("N");
            this.newRenderedAt = DateTime.UtcNow;
            HttpRuntime.Cache.Insert(CacheKeyPrefix + this.newChallengeId,
                (first + second).ToString(CultureInfo.InvariantCulture), null,
                this.newRenderedAt.Add(ChallengeLifetime), Cache.NoSlidingExpiration);
        }

        private static int NextDigit()
        {
            byte[] buffer = new byte[1];
            using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
            {
                generator.GetBytes(buffer);
            }
            return 1 + buffer[0] % 9;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (this.question == null)
            {
                this.CreateChallenge();
            }

            string answerId = this.ClientID + "_answer";
            this.AddAttributesToRender(writer);
            writer.RenderBeginTag(HtmlTextWriterTag.Span);

            writer.AddAttribute(HtmlTextWriterAttribute.For, answerId);
            writer.RenderBeginTag(HtmlTextWriterTag.Label);
            writer.WriteEncodedText(this.question);
            writer.RenderEndTag();
            writer.Write(" ");

            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, answerId);
            writer.AddAttribute(HtmlTextWriterAttribute.Name, this.AnswerFieldName);
            writer.AddAttribute(HtmlTextWriterAttribute.AutoComplete, "off");
            writer.AddAttribute(HtmlTextWriterAttribute.Size, "3");
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();

            if (!this.IsValid)
            {
                writer.Write(" ");
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "spamProtectorError");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.WriteEncodedText(String.IsNullOrEmpty(this.Text) ? this.ErrorMessage : this.Text);
                writer.RenderEndTag();
            }

            writer.RenderEndTag();
        }
    }
}

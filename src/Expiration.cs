/*
 * Holds content expiration settings whose enabled flag, option and value may each be left unset.
 * An unset one is read from the browser cache settings in ConfigHelper.Handler instead. A value is
 * stored as given and parsed only when Value is read, using the effective Option. SetDefault
 * clears all three so every getter falls back to configuration again.
 */
using System;

using Telerik.Cms.Engine.Configuration;

namespace Telerik.Cms.Engine
{
    public class Expiration
    {
        private bool? enabled;
        private ExpirationOptions? expirationOption;
        private object expirationValue;

        public Expiration()
        {

        }

        public Expiration( bool enabled, ExpirationOptions option )
        {
            this.enabled = enabled;
            this.expirationOption = option;
        }

        public Expiration( bool enabled, ExpirationOptions option, string value )
        {
            this.enabled = enabled;
            this.expirationOption = option;
            this.expirationValue = value;
        }

        public virtual bool Enabled
        {
            get
            {
                if ( this.enabled.HasValue )
                {
                    return this.enabled.Value;
                }

                return ConfigHelper.Handler.BrowserCacheSettings.ContentExpirationEnabled;
            }
            set
            {
                this.enabled = value;
            }
        }

        public virtual ExpirationOptions Option
        {
            get
            {
                if ( this.expirationOption.HasValue )
                {
                    return this.expirationOption.Value;
                }

                return ConfigHelper.Handler.BrowserCacheSettings.ExpirationSettings.Option;
            }
            set
            {
                this.expirationOption = value;
            }
        }

        /// <summary>
        /// Returns a parsed value, not the stored one: the local value's ToString text, or the
        /// configured text, goes through GetValue. For example, a stored "30" with Option
        /// ExpireAfter gives the int 30.
        /// </summary>
        public virtual object Value
        {
            get
            {
                if ( this.expirationValue != null )
                {
                    return GetValue( this.expirationValue.ToString() );
                }

                return GetValue( ConfigHelper.Handler.BrowserCacheSettings.ExpirationSettings.Value );
            }
            set
            {
                this.expirationValue = value;
            }
        }

        public virtual bool IsDefault
        {
            get
            {
                // True only while all three fields are unset; setting any property, even to the
                // configured value, makes it false.
                return this.expirationValue == null && !expirationOption.HasValue && !enabled.HasValue;
            }
        }

        protected virtual object GetValue( string value )
        {
            object expirationValue;
            // Uses the effective Option, which can come from configuration even when the value was
            // set locally.
            ExpirationOptions option = Option;
            switch ( option )
            {
                case ExpirationOptions.ExpireImmediately:
                    return 0;

                case ExpirationOptions.ExpireAfter:
                    // Text that is not a whole number, such as "abc", gives 0 instead of throwing.
                    try
                    {
                        expirationValue = int.Parse( value );
                    }
                    catch
                    {
                        expirationValue = 0;
                    }
                    break;
                // An unparseable date gives DateTime.MinValue, so this option still yields a
                // DateTime.
                case ExpirationOptions.ExpireOn:
                    try
                    {
                        expirationValue = DateTime.Parse( value );
                    }
                    catch
                    {
                        expirationValue = DateTime.MinValue;
                    }
                    break;

                default:
                    return 0;
            }

            return expirationValue;
        }

        public virtual void SetDefault()
        {
            this.enabled = null;
            this.expirationOption = null;
            this.expirationValue = null;
        }

    }
}

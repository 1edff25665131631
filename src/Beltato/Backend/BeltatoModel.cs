/*
 * Exposes one shared instance of each backend interpreter through static properties. Each getter
 * creates its interpreter on first access and returns that same object on every later read, so all
 * callers share whatever state an interpreter holds, such as the DAO inside the bundle-version
 * interpreter. No interpreter exists until its property is first read.
 */
namespace Beltato.Backend
{
    public static class BeltatoModel
    {
        /// <summary>
        /// These fields stay null until the matching property is read, so code should go through
        /// the properties rather than read the fields directly.
        /// </summary>
        private static BeltatoBundleVersionInterpreter _bundleVersion;
        private static CompeteInterpreter _compete;
        private static PremiumFeaturesInterpreter _premiumFeatures;
        private static UserInterpreter _user;
        private static FileStreamInterpreter _fileStream;

        #region Interpreters
        public static BeltatoBundleVersionInterpreter BundleVersion
        {
            get
            {
                // The first read builds the interpreter; for BundleVersion that also creates its
                // DAO.
                if (_bundleVersion == null)
                {
                    _bundleVersion = new BeltatoBundleVersionInterpreter();
                }
                return _bundleVersion;
            }
        }

        public static CompeteInterpreter Compete
        {
            get
            {
                if (_compete == null)
                {
                    _compete = new CompeteInterpreter();
                }
                return _compete;
            }
        }

        public static PremiumFeaturesInterpreter PremiumFeatures
        {
            get
            {
                if (_premiumFeatures == null)
                {
                    _premiumFeatures = new PremiumFeaturesInterpreter();
                }
                return _premiumFeatures;
            }
        }

        public static UserInterpreter User
        {
            get
            {
                if (_user == null)
                {
                    _user = new UserInterpreter();
                }
                return _user;
            }
        }

        public static FileStreamInterpreter FileStream
        {
            get
            {
                if (_fileStream == null)
                {
                    _fileStream = new FileStreamInterpreter();
                }
                return _fileStream;
            }
        }
        #endregion
    }
}

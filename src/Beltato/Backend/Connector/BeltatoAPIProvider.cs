/*
 * Gathers the API connectors and nested connector providers behind lazily created properties. Each
 * getter builds its object the first time it is read, registers it with the base class, and
 * returns that same instance on every later read. Nested providers go through AddConnectorProvider
 * and plain connectors through AddConnector, so the base class only ever learns about objects some
 * caller has already touched.
 */
namespace Beltato.Backend.Connector
{
    public class BeltatoAPIProvider : BaseConnectorProvider
    {
        /// <summary>
        /// Stays null until Compete is first read; the null check below is the only thing that
        /// keeps creation and registration to once.
        /// </summary>
        private CompeteProvider _compete;
        public CompeteProvider Compete
        {
            get
            {
                // Creation and registration sit in the same branch, so a second read skips both
                // and never registers a duplicate.
                if (_compete == null)
                {
                    _compete = new CompeteProvider();
                    // Compete and Data are providers themselves, so they are added as
                    // sub-providers rather than as connectors.
                    AddConnectorProvider(_compete);
                }

                return _compete;
            }
        }

        private DataProvider _data;
        public DataProvider Data
        {
            get
            {
                if (_data == null)
                {
                    _data = new DataProvider();
                    AddConnectorProvider(_data);
                }

                return _data;
            }
        }

        /// <summary>
        /// The remaining properties all follow one pattern: a null backing field means the
        /// connector has not been built or registered yet.
        /// </summary>
        private ConfigsConnector _configsConnector;
        public ConfigsConnector Configs
        {
            get
            {
                if (_configsConnector == null)
                {
                    _configsConnector = new ConfigsConnector();
                    // Registered with AddConnector, unlike the two provider properties above,
                    // because this is a single connector.
                    AddConnector(_configsConnector);
                }

                return _configsConnector;
            }
        }

        private LeaderboardsConnector _leaderboards;
        public LeaderboardsConnector Leaderboards
        {
            get
            {
                if (_leaderboards == null)
                {
                    _leaderboards = new LeaderboardsConnector();
                    AddConnector(_leaderboards);
                }

                return _leaderboards;
            }
        }

        private PremiumFeaturesConnector _premiumFeatures;
        public PremiumFeaturesConnector PremiumFeatures
        {
            get
            {
                if (_premiumFeatures == null)
                {
                    _premiumFeatures = new PremiumFeaturesConnector();
                    AddConnector(_premiumFeatures);
                }

                return _premiumFeatures;
            }
        }

        private UserPerformanceConnector _userPerformance;
        public UserPerformanceConnector UserPerformance
        {
            get
            {
                if (_userPerformance == null)
                {
                    _userPerformance = new UserPerformanceConnector();
                    AddConnector(_userPerformance);
                }

                return _userPerformance;
            }
        }

        private UserRegistrationConnector _userRegistration;
        public UserRegistrationConnector UserRegistration
        {
            get
            {
                if (_userRegistration == null)
                {
                    _userRegistration = new UserRegistrationConnector();
                    AddConnector(_userRegistration);
                }

                return _userRegistration;
            }
        }

        private UserTOCConnector _userTOC;
        public UserTOCConnector UserTOC
        {
            get
            {
                if (_userTOC == null)
                {
                    _userTOC = new UserTOCConnector();
                    AddConnector(_userTOC);
                }

                return _userTOC;
            }
        }
    }
}

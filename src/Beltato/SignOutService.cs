/*
 * Ends the signed-in session in two phases. SignOut first disables the Apple revoke controller if
 * one was set, aborts outstanding API requests and deactivates the current game state. It then
 * sends the logout request, and the callback handed to LogOut clears premium features, the compete
 * cache, IAP data, the pending database refresh and connection events before loading the login
 * scene. All collaborators come through the constructor except the Apple revoke controller, which
 * is attached afterwards.
 */
using Beltato.Backend.Connector;
using Beltato.Backend.Internal;

namespace Beltato
{
    /// <summary>
    /// Defines a class which deconstructs the basic session related elements and components.
    /// </summary>
    public class SignOutService : ISignOutService
    {
        private readonly IRequestAbortController _apiConnectorProvider;
        private readonly IUserLogOutRequestSender _logOutRequestSender;
        private readonly IPremiumFeaturesController _premiumFeaturesManager;
        private readonly ICompeteCacheController _competeCacheController;
        private readonly IDataRefreshService _dataRefreshService;
        private readonly IConnectionEventsSender _connectionEventsSender;
        private readonly IGameStateController _gameStateController;
        private readonly Albeza.Utilities.ISceneService _sceneService;
        private readonly IIAPFeatureDescriptionBucket _featureDescriptionsBucket;
        private readonly IIAPProductsBucket _productsBucket;

        /// <summary>
        /// Not readonly and optional: it stays null until SetAppleRevokeController is called, and
        /// SignOut skips it while it is null.
        /// </summary>
        private IAppleLoginRevokeController _appleRevokeController;

        public SignOutService(
            IRequestAbortController p_apiConnectorProvider,
            IUserLogOutRequestSender p_logOutRequestSender,
            IPremiumFeaturesController p_premiumFeaturesController,
            ICompeteCacheController p_competeCacheController,
            IDataRefreshService p_dataRefreshService,
            IConnectionEventsSender p_connectionEventsSender,
            IGameStateController p_gameStateController,
            Albeza.Utilities.ISceneService p_sceneService,
            IIAPFeatureDescriptionBucket p_featureDescriptionsBucket,
            IIAPProductsBucket p_productsBucket = null)
        {
            _apiConnectorProvider = p_apiConnectorProvider;
            _logOutRequestSender = p_logOutRequestSender;
            _premiumFeaturesManager = p_premiumFeaturesController;
            _competeCacheController = p_competeCacheController;
            _dataRefreshService = p_dataRefreshService;
            _connectionEventsSender = p_connectionEventsSender;
            _gameStateController = p_gameStateController;
            _sceneService = p_sceneService;
            _featureDescriptionsBucket = p_featureDescriptionsBucket;
            // The products bucket defaults to null, so SignOut clears it only when one was
            // supplied.
            _productsBucket = p_productsBucket;
        }

        public void SetAppleRevokeController(IAppleLoginRevokeController p_appleRevokeController)
        {
            _appleRevokeController = p_appleRevokeController;
        }

        public void SignOut()
        {
            _appleRevokeController?.Disable();
            // Aborting runs before the logout request is created, so only requests already
            // outstanding are cancelled and the logout request itself is not.
            _apiConnectorProvider.AbortAllRequests();
            _gameStateController.DeactivateCurrentGameState();

            // Every cleanup step and the scene change run only inside this callback, so they wait
            // until LogOut invokes it.
            _logOutRequestSender.LogOut(() =>
            {
                _premiumFeaturesManager.ClearPremiumFeatures();
                _competeCacheController.ClearCache();
                _featureDescriptionsBucket.Clear();
                _productsBucket?.Clear();
                _dataRefreshService.CancelDatabaseRefresh();
                _connectionEventsSender.ClearConnectionEvents();
                // The scene load runs last, after all cached session data has been cleared.
                _sceneService.LoadScene("login", Albeza.LoadSceneMode.SINGLE, true);
            });
        }
    }
}

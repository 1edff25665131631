/*
 * Keeps a user's premium features in step across a local store, a remote API and an in-memory
 * cache. A purchase is first written as a local backup, then sent to the server; only after the
 * server accepts it are the returned products stored and cached and the backup deleted. A refresh
 * queues one command per entry of LIST_UPDATE_PROCESS_ORDER. The commands retry leftover backups,
 * store the server's product list, then load the stored features into the cache. Each command
 * hands its Finish and Stop to an interpreter method as its success and failure callbacks, and the
 * interpreter turns command finishes into progress and a final success or failure call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Beltato.Utility;
using Beltato.Backend.Cache;
using Beltato.Backend.DAO;
using Beltato.Backend.Connector;
using UnityEngine;

namespace Beltato.Backend
{
  public class PremiumFeaturesInterpreter
  {
    private enum UpdateProcessType
    {
      LOCAL_VALIDATION,
      RESTORE_BACKUP_PURCHASES,
      UPDATE_PREMIUM_FEATURES,
    }

    /// <summary>
    /// Only reads the stored features into the cache, so it has no failure path and passes just
    /// Finish.
    /// </summary>
    private class LocalFeaturesValidationCommand : BasePremiumFeaturesUpdateCommand
    {
      public LocalFeaturesValidationCommand(UpdateProcessType p_commandType, string p_userEmail, PremiumFeaturesInterpreter p_interpreter) : base(p_commandType, p_userEmail, p_interpreter) {}

      public override UpdateProcessType Execute() 
      {
        _interpreter.CacheValidatedLocalPremiumFeatures(_userEmail, Finish);

        return UpdateProcessType.LOCAL_VALIDATION;
      }
    }

    private class RestoreBackupPurchasesCommand : BasePremiumFeaturesUpdateCommand
    {
      public RestoreBackupPurchasesCommand(UpdateProcessType p_commandType, string p_userEmail, PremiumFeaturesInterpreter p_interpreter) : base(p_commandType, p_userEmail, p_interpreter) {}

      public override UpdateProcessType Execute() 
      {
        _interpreter.RestoreBackupPurchases(_userEmail, Finish, Stop);

        return UpdateProcessType.RESTORE_BACKUP_PURCHASES;
      }
    }

    private class UpdatePremiumFeaturesCommand : BasePremiumFeaturesUpdateCommand
    {
      public UpdatePremiumFeaturesCommand(UpdateProcessType p_commandType, string p_userEmail, PremiumFeaturesInterpreter p_interpreter) : base(p_commandType, p_userEmail, p_interpreter) {}

      public override UpdateProcessType Execute() 
      {
        _interpreter.UpdatePremiumFeatures(_userEmail, Finish, Stop);

        return UpdateProcessType.UPDATE_PREMIUM_FEATURES;
      }
    }

    /// <summary>
    /// Holds the email and the interpreter shared by the three commands, so each Execute can
    /// forward its base Finish/Stop callbacks to the matching interpreter method.
    /// </summary>
    private abstract class BasePremiumFeaturesUpdateCommand : BaseCommand<UpdateProcessType>
    {
      protected string _userEmail;
      protected PremiumFeaturesInterpreter _interpreter;

      public BasePremiumFeaturesUpdateCommand(UpdateProcessType p_commandType, string p_userEmail, PremiumFeaturesInterpreter p_interpreter) : base(p_commandType) 
      {
        _userEmail = p_userEmail;
        _interpreter = p_interpreter;
      }
    }
    
    /// <summary>
    /// Sets the order in which commands are queued, the progress denominator and, through its last
    /// entry, when a refresh counts as finished. LOCAL_VALIDATION is last because it caches
    /// whatever the two earlier steps stored.
    /// </summary>
    private static readonly IList<UpdateProcessType> LIST_UPDATE_PROCESS_ORDER = new ReadOnlyCollection<UpdateProcessType>(new List<UpdateProcessType>() {
      UpdateProcessType.RESTORE_BACKUP_PURCHASES,
      UpdateProcessType.UPDATE_PREMIUM_FEATURES,
      UpdateProcessType.LOCAL_VALIDATION,
    });
    
    /// <summary>
    /// Set by each StartPremiumFeaturesRefresh, so a new refresh replaces the callbacks of the
    /// previous one.
    /// </summary>
    private Action<float> _callbackRefreshProgress;
    private Action _callbackRefreshFinish;
    private Action _callbackRefreshFail;
    
    private PremiumFeaturesCache _premiumFeaturesCache;
    private PremiumFeaturesDAO _premiumFeaturesDAO;
    private UserPurchaseBackupDAO _userPurchaseBackupDAO;
    private CommandQuery<UpdateProcessType> _commandQuery;

    public PremiumFeaturesInterpreter()
    {
      _premiumFeaturesCache = new PremiumFeaturesCache();
      _premiumFeaturesDAO = new PremiumFeaturesDAO("PremiumFeatures");
      _userPurchaseBackupDAO = new UserPurchaseBackupDAO("UserPurchasesBackup");
      _commandQuery = new CommandQuery<UpdateProcessType>();
    }
    
    /// <summary>
    /// A wrapper function for generating the purchase backup vo, saving, and adding the purchase to the server.
    /// </summary>
    public void SavePurchasedProduct(string p_userEmail, string p_productId, string p_storeType, string p_receiptPayload, EventHandler<OnBuyProductFinish> p_callbackFinish)
    {
      // Written before the server call so that a failed or interrupted upload leaves the purchase
      // in the local store for RestoreBackupPurchases to retry.
      var __purchaseBackup = new UserPurchasesBackupVO()
      {
        email = p_userEmail,
        product = p_productId,
        storeType = p_storeType,
        receiptPayload = p_receiptPayload,
      };

      // asynchronous process where we save the purchase in the local db and add it to the server
      _userPurchaseBackupDAO.Add(__purchaseBackup, () => {
        ConnectorManager.BeltatoAPI.PremiumFeatures.AddPurchase(p_userEmail, p_productId, p_storeType, p_receiptPayload, (p_source, p_eventArgs) => {
          Debug.Log(p_eventArgs.IsSuccess + ": BOUGHT PREMIUM FEATURES");

          // On failure the backup is kept on purpose and only the false result is reported.
          if (p_eventArgs.IsSuccess) 
          {
            _premiumFeaturesDAO.Add(p_userEmail, p_eventArgs.ListProducts, () => {
              _premiumFeaturesCache.AddToList(p_eventArgs.ListProducts);

              // The backup is deleted only after the products are both stored and cached, so the
              // purchase is never lost between steps.
              _userPurchaseBackupDAO.Delete(__purchaseBackup, () => {
                p_callbackFinish?.Invoke(null, new OnBuyProductFinish(true));
              });
            });
          }
          else
          {
            p_callbackFinish?.Invoke(null, new OnBuyProductFinish(false));
          }
        });
      });
    }

    public void ClearCache()
    {
      _premiumFeaturesCache.Clear();
    }

    public List<string> GetPremiumFeaturesList()
    {
      return _premiumFeaturesCache.listPremiumFeatures;
    }

    public void StartPremiumFeaturesRefresh(string p_userEmail, Action<float> p_callbackProgress, Action p_callbackSuccess, Action p_callbackFail)
    {
      _callbackRefreshProgress = p_callbackProgress;
      // Progress is reset to 0 at once, before any command runs.
      _callbackRefreshProgress?.Invoke(0f);

      _callbackRefreshFinish = p_callbackSuccess;
      _callbackRefreshFail = p_callbackFail;

      _commandQuery.ClearQuery();
      // ClearQuery also dropped the earlier refresh's handlers, so each refresh registers them
      // once.
      _commandQuery.onCommandFinish += CommandQuery_OnCommandFinish;
      _commandQuery.onCommandStop += CommandQuery_OnCommandStop;
      // Each entry of the order list maps to exactly one command, so changing the order list
      // changes the queued commands.
      for (var i = 0; i < LIST_UPDATE_PROCESS_ORDER.Count; i++)
      {
        BasePremiumFeaturesUpdateCommand __command = null;

        switch(LIST_UPDATE_PROCESS_ORDER[i])
        {
          case UpdateProcessType.LOCAL_VALIDATION:
            __command = new LocalFeaturesValidationCommand(UpdateProcessType.LOCAL_VALIDATION, p_userEmail, this);
            break;
          
          case UpdateProcessType.RESTORE_BACKUP_PURCHASES:
            __command = new RestoreBackupPurchasesCommand(UpdateProcessType.RESTORE_BACKUP_PURCHASES, p_userEmail, this);
            break;

          case UpdateProcessType.UPDATE_PREMIUM_FEATURES:
            __command = new UpdatePremiumFeaturesCommand(UpdateProcessType.UPDATE_PREMIUM_FEATURES, p_userEmail, this);
            break;
        }

        _commandQuery.AddCommand(__command);
      }
    }

    public void StopPremiumFeaturesRefresh()
    {
      _commandQuery.StopQueries();
    }

    /// <summary>
    /// Uploads the backups one at a time, and the next one starts only from the previous delete's
    /// callback. An empty list reports success at once. With three backups where the second fails,
    /// the first is uploaded and deleted, the second and third stay stored, and only p_callbackFail
    /// runs.
    /// </summary>
    private void AddListPurchasesBackupRecursion(int p_index, List<UserPurchasesBackupVO> p_listPurchasesBackup, Action p_callbackSuccess, Action p_callbackFail)
    {
      if (p_index >= p_listPurchasesBackup.Count)
      {
        p_callbackSuccess?.Invoke();
        return;
      }

      var __backup = p_listPurchasesBackup[p_index];

      // add purchase to server and delete from local on success. Check method in ConnectorManager (wrapper for api call) for more info.
      ConnectorManager.BeltatoAPI.PremiumFeatures.AddPurchase(__backup.email, __backup.product, __backup.storeType, __backup.receiptPayload, (p_source, p_eventArgs) => {
        if (p_eventArgs.IsSuccess)
        {
          _userPurchaseBackupDAO.Delete(__backup, () => { 
            AddListPurchasesBackupRecursion(p_index + 1, p_listPurchasesBackup, p_callbackSuccess, p_callbackFail);
          });
        }
        else
        {
          Debug.LogWarning(__backup.product + " cannot be added to the server");

          // Stops the chain here, so the later backups in the list are not tried in this run.
          p_callbackFail?.Invoke();
        }
      });
    }

    private void GetPremiumFeaturesVO(string p_userEmail, Action<List<PremiumFeatureVO>> p_callbackFinish)
    {
      _premiumFeaturesDAO.Get(p_userEmail, p_callbackFinish);
    }

    // iterate on the backed up purchase list, add the purchase to the server and delete the purchase from the local db
    private void RestoreBackupPurchases(string p_userEmail, Action p_callbackSuccess, Action p_callbackFail)
    {
      _userPurchaseBackupDAO.Get(p_userEmail, (p_listPurchasesBackup) => {
        AddListPurchasesBackupRecursion(0, p_listPurchasesBackup, p_callbackSuccess, p_callbackFail);
      });
    }

    /// <summary>
    /// Writes the server's product list to the local store only; the cache is filled later by the
    /// LOCAL_VALIDATION step reading that store.
    /// </summary>
    private void UpdatePremiumFeatures(string p_userEmail, Action p_callbackSuccess, Action p_callbackFail)
    {
      ConnectorManager.BeltatoAPI.PremiumFeatures.CheckUserProducts(p_userEmail, (object p_source, OnCheckFinishEventArgs p_eventArgs) => { 
        if (p_eventArgs.IsSuccess)
        {
          _premiumFeaturesDAO.Add(p_userEmail, p_eventArgs.ListProducts, p_callbackSuccess);
        }
        else
        {
          p_callbackFail?.Invoke();
        }
      });
    }

    /// <summary>
    /// Reads from the local store rather than the server, so it caches whatever the earlier refresh
    /// steps or past purchases saved.
    /// </summary>
    public void CacheValidatedLocalPremiumFeatures(string p_userEmail, Action p_callbackFinish)
    {
      GetPremiumFeaturesVO(p_userEmail, (p_listPremiumFeatures) => {
        _premiumFeaturesCache.AddToList(p_listPremiumFeatures);
        p_callbackFinish?.Invoke();
      });
    }

    private void UpdatePremiumFeaturesRefreshProgress(float p_value)
    {
      // Clamping keeps the reported value between 0 and 1 even if the count and the order length
      // disagree.
      _callbackRefreshProgress?.Invoke(Mathf.Clamp01(p_value));
    }

    private void CommandQuery_OnCommandFinish(UpdateProcessType p_processType)
    {
      // Progress grows as the query empties. With 3 steps, a count of 2 after the first finish
      // gives 1 - 2/3 ≈ 0.33, and a count of 0 gives 1.
      UpdatePremiumFeaturesRefreshProgress(1f - (float)_commandQuery.count / (float)LIST_UPDATE_PROCESS_ORDER.Count);

      // Success is reported only when the last step in the order list finishes, so earlier
      // finishes just move the progress.
      if (p_processType == LIST_UPDATE_PROCESS_ORDER[LIST_UPDATE_PROCESS_ORDER.Count - 1])
      {
        _callbackRefreshFinish?.Invoke();
      }
    }
    
    /// <summary>
    /// Any stopped command reports failure, whichever step it was.
    /// </summary>
    private void CommandQuery_OnCommandStop(UpdateProcessType p_processType)
    {
      _callbackRefreshFail?.Invoke();
    }

  }
}

/*
 * Puts the main card into a stacked-tile grid where the user picks which securities are active,
 * then saves that choice and moves to the next strategy step. Start reads the portfolio data and
 * the previous time range, adjusts the sandbox or front view, and starts the form change. When
 * that change completes, it sets up restriction triggers, the switch-form button and the grid
 * display, and records the starting selection for each cusip. HandleSwitchToSpatial is the
 * switch-form button callback: it checks the active-equity count, compares the current selection
 * with that record, commits to the backend only on a difference, and then changes to a spatial
 * form and the next step. Finish undoes the view changes Start made.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using System.Linq;

using Beltato.Backend;
using Beltato.Backend.Connector;
using Beltato.Static;
using Beltato.Static.Popup;

namespace Beltato
{
  public partial class PortfolioViewerApplyStrategy : ApplyStrategy
  {
    private partial class StepSelectEquities : StrategyStep
    {
      /// <summary>
      /// p_args[0] must be a CompetitionHUDManager.TimeRangeType, which is kept and passed on when
      /// this step later changes to a sandbox step.
      /// </summary>
      public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
      {
        this._strategy = p_strategy as PortfolioViewerApplyStrategy;
        this._cardView = p_view as CardView;

        this._portfolioSerializedData = ((Portfolio)this._cardView.GetMainCard().GetActivePortfolioObject()).GetPortfolioData();
        this._previousTimeRangeType = (CompetitionHUDManager.TimeRangeType)p_args[0];
        if (this._cardView.GetViewType() == View.ViewType.SANDBOX_VIEW)
        {
          SandboxView currentSandboxView = this._cardView as SandboxView;
          // Only outside CREATE_PAIRS is the current state cast to SandboxCreateGroupsState and
          // its group handlers hidden; Finish shows them again through this same field, and only
          // in that same case.
          if (currentSandboxView.currentSandboxState != SandboxState.SandboxStateType.CREATE_PAIRS)
          {
            this._sandboxCreateGroupsState = (SandboxCreateGroupsState)currentSandboxView.currentSandboxStateInstance;
            this._sandboxCreateGroupsState.HideGroupHandlers();
          }

          ((SandboxViewCanvas)currentSandboxView.canvas).ShowDateTimeText(false);
        }
        else if (this._cardView.GetViewType() == View.ViewType.FRONT_VIEW)
        {
          FrontView frontView = this._cardView as FrontView;
          FrontViewCanvas frontViewCanvas = (FrontViewCanvas)frontView.canvas;
          // While this step runs, the front view playback button shows the pause action and is
          // disabled, and toggle-button input is turned off; Finish turns toggle input back on.
          frontViewCanvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PAUSE);
          frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
          frontView.EnableToggleButtonsInputs(false);
        }

        // Gestures stay locked from here until Finish unlocks them.
        this._cardView.HideRulers(0.4f);
        this._cardView.SetMainCardGestureLocked(true);
        // The rest of Start runs in the completion callback of the change to STACKED_TILE, so the
        // current form data read inside it is a StackedTileForm.
        this._cardView.GetMainCard().ChangeForm(FormType.STACKED_TILE, delegate
        {
          // Weight contribution is shown in the grid unless the traded-flag branch below turns it
          // off.
          bool showGridDisplayWeightContribution = true;

          this._stackedTileForm = (StackedTileForm)this._cardView.GetMainCard().GetCurrentFormData();
          if (this._cardView.GetViewType() == View.ViewType.FRONT_VIEW)
          {
            (this._cardView as FrontView).onCancelExitStrategy += this.HandleExitStrategyCancel;
            (this._cardView as FrontView).ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.DISABLED, true);
          }
          else if (this._cardView.GetViewType() == View.ViewType.SANDBOX_VIEW)
          {
            (this._cardView as SandboxView).DisableRulersBenchmarkMarkers();
          }

          // Form inputs are disabled while the hints show, and EnableAllFormInputs is handed to
          // ShowGridViewHints as the callback that turns them back on.
          if (this._strategy.GetShowGridViewHint())
          {
            this._stackedTileForm.DisableFormAllInputs();
            this._strategy.ShowGridViewHints(this._stackedTileForm.EnableAllFormInputs);
            this._strategy.BlockCompeteGridViewHints();
          }

          // The three checks are exclusive and run in order: closed, then traded, then automatic.
          // A portfolio that is closed and also traded gets only the closed popup and keeps its
          // grid selection buttons and weight contribution.
          if (this._portfolioSerializedData.isClosed)
          {
            this._stackedTileForm.ActivateRestrictionTrigger();
            this._stackedTileForm.onRestrictionTriggerTap = delegate
            {
              this._strategy.OpenRestrictionPopup(AskType.EDIT_CLOSED_PORTFOLIO);
            };
          }
          else if (this._portfolioSerializedData.isTradedFlag)
          {
            this._strategy._genericCanvas.EnableGridDisplaySelectionButtons(false);

            showGridDisplayWeightContribution = false;
            this._stackedTileForm.ActivateRestrictionTrigger();
            this._stackedTileForm.onRestrictionTriggerTap = delegate
            {
              this._strategy.OpenRestrictionPopup(AskType.PORTFOLIO_HAS_TRANSACTION_GROUP);
            };
          }
          else if (this._portfolioSerializedData.isAutomatic)
          {
            this._stackedTileForm.ActivateRestrictionTrigger();
            this._stackedTileForm.onRestrictionTriggerTap = delegate
            {
              this._strategy.OpenRestrictionPopup(AskType.EDIT_BLACKBOX_PORTFOLIO);
            };
          }

          this._cardView.UpdateCardObjectsRepresentation();

          this._strategy._genericCanvas.EnableSwitchFormButtonInputs(true);
          this._strategy._genericCanvas.ActivateSwitchFormButton(true);
          this._strategy._genericCanvas.SetSwitchFormButtonCallback(this.HandleSwitchToSpatial);
          
          this._strategy._genericCanvas.ShowGridDisplay(this._portfolioSerializedData.investmentStrategy, showGridDisplayWeightContribution);

          // Only securities on their effective period are recorded, keyed by cusip. A duplicate
          // cusip makes Add throw, and HandleSwitchToSpatial looks up every effective non-group
          // security in this dictionary.
          List<StackedTileData> lstStackedForms = this._cardView.GetMainCard().GetBusinessObjectListByType<StackedTileData>(BusinessObject.BusinessObjectType.SECURITY);
          this._dictStartingSelectedEquities = new Dictionary<string, bool>();
          lstStackedForms.ForEach(delegate(StackedTileData x)
          {
            if ((x.serializedData as SecuritySerializedData).isOnEffectivePeriod)
            {
              this._dictStartingSelectedEquities.Add(x.cusip, x.serializedData.isSelected);
            }
          });
        });
      }

      /// <summary>
      /// The tap handler is cleared only if the card is still in STACKED_TILE, because the form
      /// data would be a different type otherwise.
      /// </summary>
      public override void Finish()
      {

        if (this._cardView.GetViewType() == View.ViewType.FRONT_VIEW)
        {
          FrontView frontView = this._cardView as FrontView;
          frontView.onCancelExitStrategy -= this.HandleExitStrategyCancel;
          
          frontView.EnableToggleButtonsInputs(true);
        }
        if (this._cardView.GetViewType() == View.ViewType.SANDBOX_VIEW)
        {
          ((SandboxViewCanvas)((SandboxView)this._cardView).canvas).ShowDateTimeText(true);
        }

        if (this._cardView.GetMainCard().GetCurrentForm() == FormType.STACKED_TILE)
        {
          ((StackedTileForm)this._cardView.GetMainCard().GetCurrentFormData()).onRestrictionTriggerTap = null;
        }

        this._cardView.SetMainCardGestureLocked(false);

        // In CREATE_PAIRS the card objects are just refreshed; in other sandbox states the group
        // handlers hidden by Start are shown again.
        if (this._cardView.GetViewType() == View.ViewType.SANDBOX_VIEW)
        {
          if (((SandboxView)this._cardView).currentSandboxState == SandboxState.SandboxStateType.CREATE_PAIRS)
          {
            this._cardView.UpdateCardObjectsRepresentation();
          }
          else
          {
            this._sandboxCreateGroupsState.ShowGroupHandlers();
          }
        }

        this._strategy._genericCanvas.ActivateSwitchFormButton(false);
        this._strategy._genericCanvas.HideGridDisplay();
      }

      /// <summary>
      /// The front view's inputs are disabled before the count checks below.
      /// </summary>
      private void HandleSwitchToSpatial()
      {
        if (this._cardView.GetViewType() == View.ViewType.FRONT_VIEW)
        {
          (this._cardView as FrontView).EnableInputs(false);
        }

        Card mainCard = this._cardView.GetMainCard();

        StackedTileForm stackedForm = (StackedTileForm)mainCard.GetCurrentFormData();

        // With fewer than two active equities the switch is refused and the user stays on the
        // grid. The restriction trigger is turned off only below, once the switch goes ahead.
        if (mainCard.GetCardData().numberOfActiveEquities < 2)
        {
          return;
        }

        // Pairs trading also caps the count at 12: with 13 active equities the switch is refused
        // in the same way.
        if (this._portfolioSerializedData.investmentStrategy == StrategyType.PAIRS_TRADING && mainCard.GetCardData().numberOfActiveEquities > 12)
        {
          return;
        }

        stackedForm.DeactivateRestrictionTrigger();
        stackedForm.onRestrictionTriggerTap = null;

        this._strategy._genericCanvas.HideGridDisplay();

        CardSerializedData cardData = mainCard.GetCardData();

        DateTime date = cardData.date;
        DateTime startDate = cardData.timePeriodVO.currentPeriod.startDate;
        DateTime endDate = cardData.timePeriodVO.currentPeriod.endDate;
        int datesPerPage = cardData.timePeriodVO.currentPeriod.currentPage.datesPerPage;
        string portfolioId = cardData.GetActivePortfolioData().id;

        bool hasGroups = false;
        List<string> lstSelectedEquitiesCusips = new List<string>();

        Dictionary<string, PredefinedSecuritySerializedData> dictEquitiesSerializedData = new Dictionary<string, PredefinedSecuritySerializedData>();
        // This uses the same effective-period filter as the starting record, so every non-group
        // cusip checked below has an entry there.
        List<SecuritySerializedData> lstSecurities = cardData.GetListBusinessObjectDataForType<SecuritySerializedData>(BusinessObject.BusinessObjectType.SECURITY).Where(x => x.isOnEffectivePeriod).ToList();
        bool hasChanges = false;
        // Selected non-group securities are collected by cusip, and their data is cast to
        // PredefinedSecuritySerializedData. hasChanges becomes true at the first selection that
        // differs from the record; for example, a record of A=true, B=false against a current
        // A=true, B=true gives true. Group securities only set hasGroups.
        for (int i = 0; i < lstSecurities.Count; i++)
        {
          if (lstSecurities[i].securityType != Security.SecurityType.SECURITY_GROUP)
          {
            if (lstSecurities[i].isSelected)
            {
              lstSelectedEquitiesCusips.Add(lstSecurities[i].cusip);
              dictEquitiesSerializedData.Add(lstSecurities[i].cusip, (PredefinedSecuritySerializedData)lstSecurities[i]);
            }

            if (!hasChanges && lstSecurities[i].isSelected != this._dictStartingSelectedEquities[lstSecurities[i].cusip])
            {
              hasChanges = true;
            }
          }
          else if (lstSecurities[i].securityType == Security.SecurityType.SECURITY_GROUP && !hasGroups)
          {
            hasGroups = true;
          }
        }

        if (this._cardView.GetViewType() == View.ViewType.FRONT_VIEW)
        {
          ((StackedTileForm)mainCard.GetCurrentFormData()).DisableFormAllInputs();
        }

        // The switch button stays unresponsive until the spatial form change completes and its
        // callback turns it back on.
        this._strategy._genericCanvas.EnableSwitchFormButtonInputs(false);

        // The transition is built once and then run either right away or from the backend
        // callback, so the form change never starts before the commit has answered.
        Action actionChangeToAxisForm = delegate
        {
          if (this._cardView.GetViewType() == View.ViewType.FRONT_VIEW)
          {
            (this._cardView as FrontView).ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.NONE);
            (this._cardView as FrontView).ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.COMPETITION_HUD, hasGroups);
            (this._cardView as FrontView).InitializePeriodSliderBar();
            (this._cardView as FrontView).EnableInputs(this._strategy.inputsEnabled);
          }

          this._cardView.UpdateCardObjectsRepresentation();

          // If any group is present, the card uses SPATIAL_POINT; otherwise it uses SPATIAL_TILE.
          // Only the group branch also reactivates the switch-form button.
          if(hasGroups)
          {
            mainCard.ChangeForm(FormType.SPATIAL_POINT, delegate
            {

              AudioManager.instance.TurnUpBackgroundVolume();
              if (this._cardView.GetViewType() == View.ViewType.SANDBOX_VIEW)
              {
                // In the sandbox, both branches go to SANDBOX_CREATE_GROUPS with the previous time
                // range and false; on the front view they go to SANDBOX_TO_FRONTVIEW.
                this.ChangeStep(Strategy.StepType.SANDBOX_CREATE_GROUPS, this._previousTimeRangeType, false);                
              }
              else
              {
                this.ChangeStep(Strategy.StepType.SANDBOX_TO_FRONTVIEW);
              }

              this._strategy._genericCanvas.ActivateSwitchFormButton(true);
              this._strategy._genericCanvas.EnableSwitchFormButtonInputs(true);
            });
          }
          else
          {
            mainCard.ChangeForm(FormType.SPATIAL_TILE, delegate 
            {

              AudioManager.instance.TurnUpBackgroundVolume();
              if (this._cardView.GetViewType() == View.ViewType.SANDBOX_VIEW)
              {
                if (((SandboxView)this._cardView).currentSandboxState == SandboxState.SandboxStateType.CREATE_PAIRS)
                {
                  // The pairs step receives hasChanges, so it can tell whether the selection was
                  // just committed.
                  this.ChangeStep(Strategy.StepType.SANDBOX_CREATE_PAIRS, hasChanges, this._previousTimeRangeType);
                }
                else
                {
                  this.ChangeStep(Strategy.StepType.SANDBOX_CREATE_GROUPS, this._previousTimeRangeType, false);                
                }
              }
              else
              {
                this.ChangeStep(Strategy.StepType.SANDBOX_TO_FRONTVIEW);
              }

              this._strategy._genericCanvas.EnableSwitchFormButtonInputs(true);
            });
          }
        };

        // The backend is called only when the selection differs from the starting record, so an
        // unchanged selection switches forms with no request.
        if (hasChanges)
        {
          // The commit sends the portfolio id, the selected cusips, the card date, the current
          // period's bounds and page size, and the analysis frequency.
          BeltatoBackend.instance.CompeteManager.CommitEquitiesSelectionToPortfolio
            (
              portfolioId,
              lstSelectedEquitiesCusips,
              date, startDate, endDate, datesPerPage,
              mainCard.GetAnalysisFrequency(),
              delegate (System.Object p_src, OnSaveSecurityFinishEventArgs p_args)
              {
                // On success, each returned page-data entry is matched by cusip to a selected
                // security and recalculated against the card's time period and requests. A
                // returned cusip that was not selected would throw on the lookup.
                if (p_args.IsSuccess)
                {
                  for (int i = 0; i < p_args.ListSecurityPageData.Count; i++)
                  {
                    dictEquitiesSerializedData[p_args.ListSecurityPageData[i].cusip].RecalculateData(cardData.timePeriodVO, cardData.listDataRequest, DataContainerType.PAGE_DATA, p_args.ListSecurityPageData[i], cardData.GetActivePortfolioData().investmentStrategy);
                  }
                }
                else
                {
                  // Set those commited as selected back to not selected if the backend call fails
                  ((StackedTileForm)mainCard.GetCurrentFormData()).SetActiveTiles(this._dictStartingSelectedEquities);
                }

                // The form transition runs after both success and failure, so a failed commit
                // still leaves the grid.
                actionChangeToAxisForm();
              }
            );
        }
        else
        {
          actionChangeToAxisForm();
        }
      }

      /// <summary>
      /// This handler is subscribed in Start only for the front view and removed in Finish. It
      /// re-arms the restriction trigger, which HandleSwitchToSpatial turns off, and the null check
      /// covers a cancel that arrives before Start's form-change callback has stored the form.
      /// </summary>
      private void HandleExitStrategyCancel()
      {
        if (this._stackedTileForm != null)
        {
          this._stackedTileForm.ActivateRestrictionTrigger();
        }
      }

      /// <summary>
      /// Identifies this step to the strategy as SELECT_EQUITIES.
      /// </summary>
      public override Strategy.StepType GetStepType()
      {
        return Strategy.StepType.SELECT_EQUITIES;
      }
    }
  }
}

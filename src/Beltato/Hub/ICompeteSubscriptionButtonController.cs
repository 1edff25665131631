/*
 * Compete subscription button contract in which input and visibility are switched by separate
 * calls.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Albeza;

namespace Beltato.Hub
{
   public interface ICompeteSubscriptionButtonController
   {
      void DisableInput();
      void EnableInput();

      void Hide();
      void Show();
   }
}

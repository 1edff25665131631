/*
 * Splits storage into write-side buckets (add one item or a list, clear, test for emptiness) and
 * read-side providers, so a consumer can be handed only the reading half.
 */
using Beltato.Backend.Connector;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Beltato.Backend.Internal
{
   public interface IDataStructBucket<T>
   {
      void Add(T p_data);
      void Add(List<T> p_listData);
      void Clear();
      bool IsEmpty();
   }

   public interface IDataStructProvider<T>
   {
      /// <summary>
      /// A ReadOnlyCollection blocks changes made through itself but still shows later changes to
      /// the list it wraps.
      /// </summary>
      ReadOnlyCollection<T> products { get; }
   }

   public interface IIAPFeatureDescriptionBucket
   {
      void Add(List<IAPFeatureDescriptionData> p_listData);
      void Clear();
   }

   public interface IIAPFeatureDescriptionProvider
   {
      IAPFeatureDescriptionData GetDescriptionData(string p_featureID);
      bool HasDescription(string p_featureID);
   }
}

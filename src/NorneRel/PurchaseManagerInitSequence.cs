/*
 * Initializes the purchase manager with the generated item list and the purchase system, but only
 * when an IBackendHandler service is registered. All five services are fetched once in the
 * constructor, so they must be registered before this object is built. The purchase manager's
 * complete and failed events end the sequence. Both handlers unsubscribe first, so a later event
 * cannot end it a second time.
 */
using System.Collections.Generic;
using NorneRel.Purchase;
using NorneRel.Utilities.Mono;

namespace NorneRel
{
	public class PurchaseManagerInitSequence : SequenceHandler
	{
		private IPurchaseManager purchaseManager;
		private IPurchaseSystem purchaseSystem;
		private IPurchaseVerifier purchaseVerifier;
		private IPurchaseVerificationBatcher purchaseBatcher;
		private IItemDataGenerator itemGenerator;

		public PurchaseManagerInitSequence()
		{
			purchaseManager = Services.GetService<IPurchaseManager>();
			purchaseSystem = Services.GetService<IPurchaseSystem>();
			purchaseVerifier = Services.GetService<IPurchaseVerifier>();
			purchaseBatcher = Services.GetService<IPurchaseVerificationBatcher>();
			itemGenerator = Services.GetService<IItemDataGenerator>();
		}

		public override void HandleSequence (SequenceInfo info)
		{
			base.HandleSequence (info);

			IBackendHandler backend = Services.GetService<IBackendHandler>();
			if(backend != null)
			{
				List<IItemData> items = itemGenerator.GenerateItemList();
				purchaseSystem.SetPurchaseVerifier(purchaseVerifier);
				
				purchaseManager.InitFailed += HandleFail;
				purchaseManager.InitComplete += HandleInitComplete;

				purchaseManager.Init(purchaseSystem, items);
				// The batcher receives the registered IBackendHandler, which the data center
				// sequence sets when an access token exists.
				purchaseBatcher.Init(backend);
			}
		}

		void HandleInitComplete()
		{
			RemoveListeners();
			EndSequence(true);
		}

		void HandleFail()
		{
			RemoveListeners();
			EndSequence(false);
		}

		void RemoveListeners()
		{
			if(purchaseManager != null)
			{
				purchaseManager.InitComplete -= HandleInitComplete;
				purchaseManager.InitFailed -= HandleFail;
			}
		}
	}
}

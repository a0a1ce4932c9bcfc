/*
 * Fills a service registry with the concrete services, then registers two initialization chains
 * with the sequence manager. Services must be registered first, because AssembleSequenceChains
 * looks up ISequenceManager in the same registry. Each step returns early with a warning when no
 * registry was supplied. The chains are only registered here; they run later when a caller starts
 * them by key.
 */
using NorneRel.Purchase;
using NorneRel.Purchase.Soomla;
using NorneRel.Analytics;
using NorneRel.AdEvents;
using NorneRel.Utilities.Mono;
using NorneRel.Data;
using NorneRel.Gold;
using NorneRel.Social;
using NorneRel.Account;

namespace NorneRel
{
	// list of services are registered here - ensure that the services are cherry-picked here
	public class ServicesAssembler
	{
		private string gameID;
		private string gameToken;
		private string gameVersion;
		private IServiceRegistry serviceRegistry;

		public ServicesAssembler(string gameID, string gameToken, string gameVersion, IServiceRegistry serviceRegistry)
		{
			this.gameID = gameID;
			this.gameToken = gameToken;
			this.gameVersion = gameVersion;
			this.serviceRegistry = serviceRegistry;
		}	
				
		public void Assemble()
		{
			if (NotInitialized()) { return; }

			AssembleServices();
			AssembleSequenceChains();
		}

		private void AssembleServices()
		{
			if (NotInitialized()) { return; }

			// register mono helper
			serviceRegistry.RegisterService(typeof(MonoUtility), new MonoUtility(false));
            serviceRegistry.RegisterService(typeof(IDataCenter), new DataCenter());
			serviceRegistry.RegisterService(typeof(ISequenceManager), new InitSequenceManager());
			
			serviceRegistry.RegisterService(typeof(IPurchaseManager), new PurchaseManager());
			serviceRegistry.RegisterService(typeof(IPurchaseSystem), new SoomlaPurchaseSystem());
			serviceRegistry.RegisterService(typeof(IItemDataGenerator), new GenerateItemDataFromJson());
			// One batcher instance is shared. It is registered as IPurchaseVerificationBatcher and
			// also passed into the Google Play verifier, so the verifier and the purchase sequence
			// work with the same object.
			IPurchaseVerificationBatcher purchaseBatcher = new PurchaseVerificationBatcher();
			serviceRegistry.RegisterService(typeof(IPurchaseVerificationBatcher), purchaseBatcher);
			serviceRegistry.RegisterService(typeof(IPurchaseVerifier), new GooglePlayVerification(purchaseBatcher));

			serviceRegistry.RegisterService(typeof(IGoldManager), new GoldManager());
			serviceRegistry.RegisterService(typeof(ISocialHelper), new FacebookHelper());

			// One manager object serves both analytics interfaces, so a lookup by either type
			// returns the same instance. The ad events manager below follows the same pattern.
			AnalyticsManager analyticsManager = new AnalyticsManager();
			serviceRegistry.RegisterService(typeof(IAnalyticsManager), analyticsManager);
			serviceRegistry.RegisterService(typeof(IAnalyticsBridge), analyticsManager);

			AdEventsManager adEventsManager = new AdEventsManager();
			serviceRegistry.RegisterService(typeof(IAdEventsManager), adEventsManager);
			serviceRegistry.RegisterService(typeof(IAdEventsTracker), adEventsManager);
		}

		private void AssembleSequenceChains()
		{
			if (NotInitialized()) { return; } 

			// Each chain holds one handler, so that handler's end completes the whole group.
			// Further handlers added to a list would be chained after the previous one by
			// AddInitSequence.
			ISequenceManager sequenceManager = serviceRegistry.GetService<ISequenceManager>();

			// register the datacenter sequence - note call this prior to registering the passport
			sequenceManager.AddInitSequence(
				"DataCenterInit",
				new System.Collections.Generic.List<ISequenceHandler> { 
					new DataCenterInitSequence (gameID, gameToken, gameVersion),
					/*Extra modules can be added here*/
				}
			);

			// register the passport sequence
			sequenceManager.AddInitSequence (
				"PassportInit",
				new System.Collections.Generic.List<ISequenceHandler> { 
					new PassportInitSequence (gameID, gameToken, gameVersion),
					/*Extra modules can be added here*/
				}
			);
		}

		private bool NotInitialized()
		{
			if (serviceRegistry == null) 
			{ 
				UnityEngine.Debug.LogWarning("[ServiceAssembler]ServiceAssembler | assembler not yet initialized"); 
				return true;
			} 
			return false;
		}
	}
}

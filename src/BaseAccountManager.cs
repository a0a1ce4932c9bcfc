using UnityEngine;
using System;
using System.Collections.Generic;
using NorneRel.Account;
using System.Collections;
using Core.Utilities;

/// <summary>
/// Base account manager.
/// </summary>
public abstract class BaseAccountManager<T> : IAccountManager where T : IUserData, new()
{
	#region Events

	/// <summary>
	/// Occurs when the login status changes.
	/// The delegate receives the new login type.
	/// </summary>
	public event Action<LoginType> LogTypeChanged;

	/// <summary>
	/// Occurs when init complete.
	/// </summary>
	public event Action InitComplete;

	/// <summary>
	/// Occurs when login complete.
	/// </summary>
	public event Action LoginComplete;

	/// <summary>
	/// Occurs when login fails.
	/// </summary>
	public event Action LoginFailed;

	/// <summary>
	/// Occurs when logout complete.
	/// </summary>
	public event Action LogoutComplete;

	/// <summary>
	/// Occurs when logout fails.
	/// </summary>
	public event Action LogoutFailed;

	#endregion

	#region Protected Variables
	protected T accountData;
	protected ISocialHelper socialHelper;
	protected IBackendHandler backendHandler;
	protected ILocalStorage localStorage;
	#endregion

	#region Private Variables
    private LoginType logStatus;
	private bool isStraightToSocial;
	private bool isForcedOffline;
	private bool isRelogin;
	private bool isReloginFailed;
	private MonoBehaviour engine;
	private string[] extraPermissions;
	private DeviceIDAlias deviceIdAlias;
	#endregion

	#region Properties

	/// <summary>
	/// Used to retrieve the set status of the current player. Offline / Online (Social / Device).
	/// </summary>
	/// <value>The current login type.</value>
	public LoginType LogStatus
	{
		// Raised on every assignment, even when the value is unchanged, so listeners can see the
		// same type repeatedly.
		get{ return logStatus; }
		protected set{ 
			logStatus = value; 

			if(LogTypeChanged != null)
			{
				LogTypeChanged(logStatus);
			}
		}
	}

	/* Identifiers of the logged user */
	public abstract string AccountId{ get; }
	public abstract string SocialId{ get; }
	public abstract string AccessToken{ get; }
	public abstract string UserItemId{ get; }
	public abstract string SocialUserName{ get; }

	#endregion

	#region Constructor

	/// <summary>
	/// Initializes a new instance of the <see cref="BaseAccountManager`1"/> class.
	/// </summary>
	/// <param name="engine">The engine used for starting coroutine.</param>
	/// <param name="socialHelper">The social helper.</param>
	/// <param name="localStorage">The local storage.</param>
	/// <param name="backendHandler">The backend handler.</param>
	/// <param name="extraPermissions">Extra permissions.</param>
	public BaseAccountManager(MonoBehaviour engine, ISocialHelper socialHelper, ILocalStorage localStorage, 
		IBackendHandler backendHandler, string[] extraPermissions)
	{
		this.socialHelper = socialHelper;
		this.backendHandler = backendHandler;
		this.engine = engine;
		this.localStorage = localStorage;
		this.extraPermissions = extraPermissions;
		this.isRelogin = false;

		// Built before SetDefaults so the device ID is read and stored as soon as the manager
		// exists.
		this.deviceIdAlias = new DeviceIDAlias (this.localStorage);

        // Runs inside the constructor, where LogTypeChanged can have no subscribers yet, so this
        // first Offline status is not reported.
        this.SetDefaults();
	}

	#endregion

	#region Abstract Methods to be implemeted

	/// <summary>
	/// Checks if has account.
	/// </summary>
	/// <returns><c>true</c>, if account. <c>false</c>, if otherwise.</returns>
	protected abstract bool HasAccount();

	/// <summary>
	/// Checks if has valid token.
	/// </summary>
	/// <returns><c>true</c>, if valid token. <c>false</c> if otherwise.</returns>
	protected abstract bool HasValidToken();

	/// <summary>
	/// Checks whether the user is logged in with social network login.
	/// </summary>
	/// <returns><c>true</c>, if social login. <c>false</c> if otherwise.</returns>
	protected abstract bool IsSocialLogin();

	/// <summary>
	/// Checks whether the user is logged in with device login..
	/// </summary>
	/// <returns><c>true</c>, if device login. <c>false</c> if otherwise.</returns>
	protected abstract bool IsDeviceLogin();

	/// <summary>
	/// Converts the json result into account data.
	/// </summary>
	/// <returns>The account data.</returns>
	/// <param name="jsonResult">Json result.</param>
	protected abstract T ConvertToAccountData(string jsonResult);

	/// <summary>
	/// Gets the device request body.
	/// </summary>
	/// <returns>The device request body.</returns>
	protected abstract IJsonSerializable GetDeviceRequestBody();

	/// <summary>
	/// Gets the social request body.
	/// </summary>
	/// <returns>The social request body.</returns>
	protected abstract IJsonSerializable GetSocialRequestBody();

	/// <summary>
	/// Gets the device login UR.
	/// </summary>
	/// <returns>The device login UR.</returns>
	protected abstract string GetDeviceLoginURL();

	/// <summary>
	/// Gets the social login URL.
	/// </summary>
	/// <returns>The social login URL.</returns>
	protected abstract string GetSocialLoginURL();

	#endregion

	#region Protected Methods

	/// <summary>
	/// Sets the defaults.
	/// </summary>
	protected void SetDefaults()
	{
		// Clearing this flag is the only thing that lets Relogin run again after a failed relogin.
		this.isReloginFailed = false;
		this.LogStatus = LoginType.Offline;
        this.accountData = new T();
        this.accountData.GenerateDefaultData();
	}

	/// <summary>
	/// Login by device id.
	/// </summary>
	/// <param name="completeEvent">action for successful login.</param>
	/// <param name="failEvent">action for failed login.</param>
	protected void LoginByDevice(Action completeEvent, Action failEvent = null)
	{
		// An invalid device ID never reaches the backend. The caller still gets exactly one
		// callback: failEvent if given, otherwise completeEvent.
		if(!deviceIdAlias.IsValidDeviceId)
		{
			if( failEvent != null )
			{
				failEvent();
			}
			else if (completeEvent != null )
			{
                completeEvent();
            }
		}
		else 
		{
			// Without failEvent, completeEvent also runs on failure. Callers that pass only one
			// action are always resumed but cannot tell success from failure.
			this.backendHandler.MakeBackendRequest( GetDeviceLoginURL(), 
        		new BackendCallback((result) => {

					BenchmarkTimeGatherer.TagTime("Account Manager - Login Device");
        			if( result.Success ){
        				
        				this.accountData = ConvertToAccountData(result.Body); 

                        // Saved before LogStatus changes, so LogTypeChanged listeners find the new
                        // account already stored.
                        localStorage.SaveUserData(accountData, string.Empty);                        
                        this.LogStatus = LoginType.OnlineDevice;
						if(completeEvent != null )
						{
							completeEvent();
						}
        			}
        			else
        			{        
						if( failEvent != null )
        				{
							failEvent();
        				}
						else if (completeEvent != null )
						{
							completeEvent();
						}
                    }
        		}), 
        			GetDeviceRequestBody(),
        			IWWW2_HttpMethod.POST);
		}
	}

	/// <summary>
	/// Login with social network.
	/// </summary>
	/// <param name="loginComplete">Callback when login is successful</param>
	/// <param name="loginFailed">Callback when login failed.</param>
	protected void LoginSocialNetwork(Action loginComplete, Action loginFailed = null)
	{
        // An existing valid session skips the platform login and reports success at once.
        if (!socialHelper.IsSessionValid)
        {
            socialHelper.Login((success, message) => {
                if (success)
                {
					if( loginComplete != null )
					{
						loginComplete();
					}
				}
                else
                {
					if( loginFailed != null )
					{
						loginFailed();
					}
				}
            }, this.extraPermissions);
        }
		else if(loginComplete != null)
		{
			loginComplete();
		}
	}

	/// <summary>
	/// Login by token retrieved by social network.
	/// </summary>
	/// <param name="completeEvent">Complete callback.</param>
	/// <param name="failEvent">Fail callback.</param>
	protected void LoginByToken(Action completeEvent, Action failEvent = null)
	{
        // Failure handling is the same as in LoginByDevice: completeEvent stands in for a missing
        // failEvent.
        this.backendHandler.MakeBackendRequest( GetSocialLoginURL(), 
			new BackendCallback((result) => {

				BenchmarkTimeGatherer.TagTime("Account Manager - Login Token");
				if( result.Success ){
					
					this.accountData = ConvertToAccountData(result.Body); 
				
					localStorage.SaveUserData(accountData, string.Empty);

					this.LogStatus = LoginType.OnlineSocial;        					
					if(completeEvent != null )
					{
						completeEvent();
					}
				}
				else
				{      
					if( failEvent != null )
					{
						failEvent();
					}
					else if(completeEvent != null )
					{
                        completeEvent();
					}
                }
			}), 
				GetSocialRequestBody(),
				IWWW2_HttpMethod.POST);
	} 
	
	/// <summary>
	/// Login with multiple tries by token.
	/// </summary>
	/// <param name="trialCount">Trial count.</param>
	/// <param name="eventComplete">Complete callback.</param>
	/// <param name="eventFailed">Fail callback.</param>
	protected void LoginTriesByToken(int trialCount, Action eventComplete, Action eventFailed = null)
	{
		// The failure action here is never null, so completeEvent runs only on success. A
		// trialCount of 3 gives up to four attempts: the first one plus three retries.
		LoginByToken (eventComplete, () => {
			
			Debug.LogWarning ("[AccountManager]LoginTriesByToken, " + trialCount);
			// When the retries run out, the social session is closed before eventFailed, so a
			// later attempt starts from a fresh platform login.
			if( trialCount <= 0)
			{
				Debug.LogWarning ("[AccountManager]Login Error, failed retrieving data!");
				
				this.socialHelper.Logout();

				if(eventFailed != null)
				{
					eventFailed();
				}
			}
			else
			{
				LoginTriesByToken(trialCount - 1, eventComplete, eventFailed);
			}

		});
	}

	/// <summary>
	/// Calls the init complete delegate.
	/// </summary>
	protected void CallInitCompleteDelegate()
	{
		if( InitComplete != null )
		{
			InitComplete();
		}
	}

	/// <summary>
	/// Gets the init complete delegate.
	/// </summary>
	/// <returns>The init complete delegate.</returns>
	protected Action GetInitCompleteDelegate()
	{
		return InitComplete;
	}

	/// <summary>
	/// Gets the login failed delegate.
	/// </summary>
	/// <returns>The login failed delegate.</returns>
	protected Action GetLoginFailedDelegate()
	{
		return LoginFailed;
	}

	/// <summary>
	/// Gets the login completed delegated.
	/// </summary>
	/// <returns>The login completed delegate.</returns>
	protected Action GetLoginCompletedDelegated()
	{
		return LoginComplete;
	}

	/// <summary>
	/// The Initialisation path that determines how the login will go based on the flow of the game.
	/// </summary>
	/// <param name="forceOffline">Flag to determine if the game should be played in offline mode only.</param>
	/// <param name="forceSocial">Flag to determine if the game should be played in social mode only.</param>
	protected virtual void InitialisationPath (bool forceOffline, bool forceSocial)
	{
		/* Sends Benchmarking info if Social is initialised or not */
		if(this.socialHelper.IsInitialised)
		{
			BenchmarkTimeGatherer.TagTime("Account Manager - Soical Network Init");
		}
		else
		{
			BenchmarkTimeGatherer.TagTime("Account Manager - No Social Network Init");
		}
            
		// If game is forced offline
		if( forceOffline ){
			
			this.SetDefaults();

            localStorage.SaveUserData(accountData, string.Empty);
			
			if (InitComplete != null)
			{
				InitComplete();
			}
		} // If it is forced to use social, login with social 
		else if (forceSocial)
		{	
			// Make sure the Social network is Initialised
			MakeSureSocialIsInitialised (()=>{

				// Login with social network
				LoginSocialNetwork(()=>{

					BenchmarkTimeGatherer.TagTime("Account Manager - Login Social Network");

					// Login by token
                    LoginByToken(InitComplete, null);
				}, InitComplete);
			}); 				
		} // If user has logged in device before 
		else if (this.IsDeviceLogin ()) {
                
			// Check if token is same
			if (HasValidToken()) {

				BenchmarkTimeGatherer.TagTime("Account Manager - Init Fast Device Login");
				// if it is, no need to make an extra call and set login status 
				this.LogStatus = LoginType.OnlineDevice;

				if (this.InitComplete != null) {
					this.InitComplete ();
				}
			} // If the token is not valid 
			else {

				// A failed refresh still marks the status OnlineDevice, keeping the earlier device
				// account usable offline.
				this.LoginByDevice (this.InitComplete, () => {

					this.LogStatus = LoginType.OnlineDevice;

					if (this.InitComplete != null) {
						this.InitComplete ();
					}
				});
			}
            
		} // If user has logged in social network before
		else if (this.IsSocialLogin ()) { 

			// Check if token is same
			if (this.HasValidToken ()) {

				BenchmarkTimeGatherer.TagTime("Account Manager - Init Fast Social Login");
				// if it is, no need to make an extra call and set login status 
				this.LogStatus = LoginType.OnlineSocial;
                    
				// The game is released at once with the cached token. The session check below runs
				// afterwards, and a successful token login there raises InitComplete a second
				// time.
				if (this.InitComplete != null) {
					this.InitComplete ();
				}

				// Make sure the Social network is Initialised
				MakeSureSocialIsInitialised (()=>{
						
					// Only try to login if there is no session
					if(!socialHelper.IsSessionValid)
					{
						// Let the game run on 
						// Login by token
						LoginByToken(this.InitComplete, ()=>{
								
							BenchmarkTimeGatherer.TagTime("Account Manager - Token Login Falied");
							// Login on social network
							LoginSocialNetwork(()=>{

								BenchmarkTimeGatherer.TagTime("Account Manager - Login Social Network");
									
								// Login by token
								LoginByToken(null);
							},()=>{

								BenchmarkTimeGatherer.TagTime("Account Manager - Failed Login Social Network");
								// The status stays OnlineSocial so the cached social account keeps
								// working without a live session.
								this.LogStatus = LoginType.OnlineSocial;
							});
						});
					}
				});
			} 
			else {
				// Make sure the Social network is Initialised
				MakeSureSocialIsInitialised (() => {
						
					// Login by token
					LoginByToken (this.InitComplete, () => {
							
						BenchmarkTimeGatherer.TagTime("Account Manager - Token Login Falied");
						// Login with social network
						LoginSocialNetwork (() => {

							BenchmarkTimeGatherer.TagTime("Account Manager - Login Social Network");
							// Login by token
							LoginByToken (InitComplete);
						},()=>{

							BenchmarkTimeGatherer.TagTime("Account Manager - Failed Login Social Network");
							// The earlier social status is kept even though no login succeeded,
							// and the game is released.
							this.LogStatus = LoginType.OnlineSocial;

							if(this.InitComplete != null)
							{
								this.InitComplete();
							}
						});
					});
				});
			}
            
		} // login as device new
		else {

			BenchmarkTimeGatherer.TagTime("Account Manager - Init New User");
			// Let the game run on 
			if(InitComplete != null)
			{
				InitComplete();
			}

			// Login by device
			LoginByDevice(this.LoginComplete, this.LoginFailed);	
		}
	}

	/// <summary>
	/// Makes sure social is initialised.
	/// </summary>
	/// <param name="afterSocialInitCallback">After social init callback.</param>
	protected void MakeSureSocialIsInitialised(Action afterSocialInitCallback)
	{
		// Make sure the Social network is Initialised
		if(!this.socialHelper.IsInitialised)
		{
			// The engine MonoBehaviour hosts the wait, so the callback is lost if that object is
			// destroyed or disabled first.
			this.engine.StartCoroutine(SocialInitialised(afterSocialInitCallback));
		} // If it is initialised, run the callback 
		else if(afterSocialInitCallback != null)
		{
			afterSocialInitCallback();
		}
	}

	/// <summary>
	/// Check whether social is initialised yet or not.
	/// </summary>
	/// <param name="afterSocialInitCallback">After social init callback.</param>
	private IEnumerator SocialInitialised(Action afterSocialInitCallback)
	{
		// Yield until social is initialised
		while(!this.socialHelper.IsInitialised)
		{
			yield return null;
		}
		// When it is, run the callback
		if(afterSocialInitCallback != null)
		{
			afterSocialInitCallback();
		}
	}

	/// <summary>
	/// The action for when it failed to relogin.
	/// </summary>
	private void ReloginFailedCallback ()
	{
		// Stays set until SetDefaults, so every later Relogin call does nothing.
		this.isReloginFailed = true;
		this.isRelogin = false;

		if (this.LoginFailed != null) {

			this.LoginFailed();
		}
	}

	/// <summary>
	/// The action for when it successfully relogin.
	/// </summary>
	private void ReloginCompleteCallback()
	{
		this.isRelogin = false;

		if(this.LoginComplete != null)
		{
			this.LoginComplete();
		}
	}
	#endregion

	#region Interface Methods
	/// <summary>
	/// Init the Account Manager.
	/// </summary>
	/// <param name='gameId'>
	/// The Game Id for the parent game.
	/// </param>
	/// <param name='gameToken'>
	/// The Game Token for the parent game.
	/// </param>
	/// <param name='gameVersion'>
	/// The Game version which the game is running on.
	/// </param>
	/// <param name='isStraightToSocial'>
	/// Flag to determine if the game will be running in social Only.
	/// </param>
	/// <param name='isForcedOffline'>
	/// Flag to determine if the game will be running in offline Only.
	/// </param>
	public void Init(string gameId, string gameToken, string gameVersion, bool isStraightToSocial = false, bool isForcedOffline = false)
	{	
		BenchmarkTimeGatherer.TagTime("Account Manager - Init");
		this.isStraightToSocial = isStraightToSocial;
		this.isForcedOffline = isForcedOffline;

        // The backend must be initialised before InitialisationPath, which can send requests
        // straight away.
        this.backendHandler.Init(engine, gameId, gameToken, gameVersion);
		// Defaults first, so a fresh instance exists before the stored data replaces it.
		this.SetDefaults ();

        // Load user data
        accountData = localStorage.LoadUserData<T>();

        // Initialises the social network
        this.socialHelper.Init(() => { });
        this.InitialisationPath(this.isForcedOffline, this.isStraightToSocial);
	}

	/// <summary>
	/// Makes the user to login with social network.
	/// </summary>
	public void Login()
	{	
        this.MakeSureSocialIsInitialised(() => {

			this.LoginSocialNetwork(() => {

				BenchmarkTimeGatherer.TagTime("Account Manager - Login Social Network");
                // Up to four token attempts; if all fail, the social session is logged out before
                // LoginFailed.
                this.LoginTriesByToken(3, this.LoginComplete, this.LoginFailed);
                
            }, this.LoginFailed);            
        });
    }

	/// <summary>
	/// Makes user logout of the game.
	/// </summary>
	public void Logout()
	{	
		this.socialHelper.Logout();
		// Also clears the relogin failure flag and sets the status to Offline, raising
		// LogTypeChanged.
		this.SetDefaults ();
        
		localStorage.SaveUserData(accountData, string.Empty); 

		if(this.LogoutComplete != null)
		{
			LogoutComplete();
		}

		// Login as a device user after
		this.LoginByDevice(this.LogoutComplete);
	}

	/// <summary>
	/// Relogins the user from app save status.
	/// </summary>
	public void Relogin()
	{
		// One relogin at a time, and none at all after a relogin has failed.
		if (!this.isReloginFailed && !this.isRelogin) {

			this.isRelogin = true;

			// If device login
			if (this.LogStatus == LoginType.OnlineDevice) {
				
				this.LoginByDevice (this.ReloginCompleteCallback, this.ReloginFailedCallback);
			} // If social login
			else if (this.LogStatus == LoginType.OnlineSocial) {
                
				// Make sure the Social network is Initialised
				MakeSureSocialIsInitialised (() => {
						
					// Check token
					if (this.socialHelper.IsSessionValid && !string.IsNullOrEmpty (this.socialHelper.AccessToken)) {
						
						// An existing token is reused without a platform login prompt.
						this.LoginTriesByToken (3, this.ReloginCompleteCallback, this.ReloginFailedCallback);
					} else {
						// Login by social network
						LoginSocialNetwork (() => {
							
							// Login by token
							this.LoginTriesByToken (3, this.ReloginCompleteCallback, this.ReloginFailedCallback);
						}, this.ReloginFailedCallback);
					}
				});
			}
			else {
				this.isRelogin = false;
			}
		}
	}

	public string GetDeviceId ()
	{
		return deviceIdAlias.DeviceId;
	}

	public string GetDeviceIdAlias ()
	{
		return deviceIdAlias.Alias;
	}

    #endregion
}

using UnityEngine;

public class MainState{

    private static MainState instance;
    public bool isRun;
    /// <summary>
    /// check net support
    /// </summary>
    private bool _netSupport;
    /// <summary>
    /// Created lazily on first access; the same instance is returned afterwards.
    /// </summary>
    public static MainState Instance
    {
        
        get{
            if (instance == null){
				instance = new MainState();

            }
            return instance;
        }

    }
    /// <summary>
    /// getter net support
    /// </summary>
    /// <value><c>true</c> if net support; otherwise, <c>false</c>.</value>
    public bool netSupport
	{
		// Re-checked on every read. NotReachable means no route; any other value does not prove a
		// server answers.
		get{
				if (Application.internetReachability == NetworkReachability.NotReachable) {
					_netSupport = false;
				} else {
					_netSupport = true;
				}
			return _netSupport;
			}
		 }
}

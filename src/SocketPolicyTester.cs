using System.Collections;
using UnityEngine;

/// <summary>
/// Socket policy tester, queries a policy server on policyHost to fetch a 
/// socket policy and logs whether it was received.
/// </summary>
public class SocketPolicyTester : MonoBehaviour
{
    #region Constants

    /// <summary>
    /// Policy IP
    /// </summary>
    public const string POLICY_IP = "192.168.1.22";

    /// <summary>
    /// Port
    /// </summary>
    public const int PORT = 65432;

    /// <summary>
    /// Timeout
    /// </summary>
    public const int TIMEOUT = 2000;
    #endregion

    /// <summary>
    /// Policy server's host, POLICY_IP unless the scene sets it
    /// </summary>
    public string policyHost = POLICY_IP;

    #region Data
    /// <summary>
    /// To remember if we are finished
    /// </summary>
    private bool finished;

    /// <summary>
    /// To remember if we displayed the result
    /// </summary>
    private bool displayed;

    /// <summary>
    /// Marker for policy result
    /// </summary>
    private bool policyFetched;

    /// <summary>
    /// Track elapsed time
    /// </summary>
    private float elapsedTime;
    #endregion

    #region Monobehaviours

    /// <summary>
    /// Called in the first frame
    /// </summary>
    public void Start()
    {
        StartCoroutine(fetchPolicy());
    }

    /// <summary>
    /// Called at each frame
    /// </summary>
    public void Update()
    {
        // Increment the elapsed time
        this.elapsedTime += Time.deltaTime;
        // finished is set only at the end of fetchPolicy, and displayed keeps the end message to
        // one log line.
        if (finished && !displayed)
        {
            Debug.Log("-- SocketPolicyTester ended --");
            displayed = true;
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Fetch a policy
    /// </summary>
    private IEnumerator fetchPolicy()
    {
        // Request the policy
        policyFetched = Security.PrefetchSocketPolicy(policyHost, PORT, TIMEOUT);

        // Wait until 2 seconds have elapsed
        while (!policyFetched && elapsedTime < 2f)
        {
            // Yields one frame per pass. Update advances elapsedTime from the first frame, not
            // from the request, so the wait ends once 2 seconds of play time have passed.
            yield return null;
        }

        if (policyFetched)
        {
            Debug.Log("Policy received :-) ");
        }
        else
        {
            Debug.Log("Policy not received! :-(");
        }

        // Set only after the result is logged, so the end message always comes after it.
        finished = true;
    }
    #endregion
}

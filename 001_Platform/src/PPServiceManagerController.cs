/*
 * Keeps one PPServiceManagerController component alive in the scene and passes string messages to
 * whatever handler is assigned to CallbackDelegate. GetInstance creates a GameObject hosting the
 * component on its first call in play mode. Any Awake overwrites the static reference, so the most
 * recently woken component wins. Exceptions thrown by the handler are logged and swallowed.
 */
using UnityEngine;
using System;

public class PPServiceManagerController : MonoBehaviour 
{   
    private static PPServiceManagerController instance_=null;
    private static bool initialized = false;
    void Awake()
    {
        instance_ = this;
        initialized = true;
    }


    public Action<string> CallbackDelegate;
	/// <summary>
	/// With no handler assigned, the message is silently dropped.
	/// </summary>
	public void	HanddelCallBackMessage(string Message) 
    {  
        try
        {
            if (CallbackDelegate != null)
            {
                CallbackDelegate(Message);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }
        
    }
    private static void  Initialize()
    {
        // Outside play mode nothing is created, so GetInstance returns null unless an Awake has
        // already run.
        if (initialized == false && Application.isPlaying)
        {
            initialized = true;
            GameObject controller = new GameObject("PPServiceManagerController");
            instance_ = controller.AddComponent<PPServiceManagerController>();
        }
       
    }
    void Start()
    {
        this.name = "PPServiceManagerController";
    }

    public static PPServiceManagerController GetInstance()
    {
        Initialize();
        return instance_;
    }
}

/*
 * Lets any thread queue actions that the enabled instance runs on Unity's main thread during its
 * next Update. Queuing adds to invokeInUnity under a lock, and Update moves the queue into
 * executionCopy under the same lock, then runs the actions outside it so callers are not blocked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnityThread : MonoBehaviour
{
    private static UnityThread instance;

    private readonly object invokeMutex = new object();

    private List<Action> invokeInUnity = new List<Action>();
    private List<Action> executionCopy = new List<Action>();

    public static void Invoke(params Action[] actions)
    {
        if (instance == null)
        {
            Debug.LogError("No active UnityThread instance in scene");
            return;
        }

        instance.InvokeMain(actions);
    }

    void OnEnable()
    {
        // The most recently enabled instance becomes the target, and Invoke drops actions with an
        // error while no instance is enabled.
        instance = this;
    }

    void OnDisable()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    void Update()
    {
        lock (invokeMutex)
        {
            executionCopy.AddRange(invokeInUnity);
            invokeInUnity.Clear();
        }
        foreach (var action in executionCopy)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                // A failing action is logged and the remaining actions still run.
                Debug.LogException(e);
            }
        }
        executionCopy.Clear();
    }

    public void InvokeMain(params Action[] actions)
    {
        lock (invokeMutex)
        {
            foreach (Action action in actions)
            {
                invokeInUnity.Add(action);
            }
        }
    }
}

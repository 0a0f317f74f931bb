/*
 * Supplies scene-configured messages that replace the default-only table, through
 * InformationMessages.NewDataLoaded when this component awakens.
 */
using UnityEngine;
using System.Collections.Generic;

public class InformationMessagesData : MonoBehaviour 
{
    public List<InformationMessage> _messages = new List<InformationMessage>();
    
    void Awake()
    {
        if (InformationMessages.instance != null)
        {
            InformationMessages.instance.NewDataLoaded(this);
        }
        else
        {
            FC.Debug.LogError("InformationMessages not created.");
        }
    }
}

/*
 * Initializes Unity Services and then signs in anonymously on awake, logging any failure instead
 * of rethrowing it.
 */
using UnityEngine;
using Unity.Services.Core;
using Unity.Services.Authentication;

public class Initialization : MonoBehaviour
{
    private async void Awake()
    {
        try
        {
            await UnityServices.InitializeAsync();
            await AuthenticationService.Instance.SignInAnonymouslyAsync();
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }
}

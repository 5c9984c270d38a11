// Stand-in for Photon PUN Classic's PhotonView, PunRPC, PhotonTargets and PhotonMessageInfo (global namespace; not the real Photon code).
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

public enum PhotonTargets
{
    All
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public struct PhotonMessageInfo
{
    public PhotonMessageInfo(PhotonPlayer sender)
    {
        this.sender = sender;
    }

    public PhotonPlayer sender { get; }
}

public class PhotonView : MonoBehaviour
{
    // The local copy of this view gets the call at once, from the local player. Its [PunRPC] method is looked up
    // on the view's own object, else on the nearest parent that has one (a scene may hold the view on a child).
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonMessageInfo info = new PhotonMessageInfo(PhotonNetwork.player);
        for (Transform t = transform; t != null; t = t.parent)
        {
            bool found = false;
            foreach (MonoBehaviour behaviour in t.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (behaviour.gameObject != t.gameObject) continue;
                foreach (MethodInfo method in behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (method.Name != methodName || !method.IsDefined(typeof(PunRPC), true)) continue;
                    found = true;
                    ParameterInfo[] declared = method.GetParameters();
                    object[] args = parameters;
                    if (declared.Length == parameters.Length + 1 && declared[parameters.Length].ParameterType == typeof(PhotonMessageInfo))
                    {
                        args = new object[parameters.Length + 1];
                        parameters.CopyTo(args, 0);
                        args[parameters.Length] = info;
                    }
                    if (declared.Length != args.Length)
                    {
                        Debug.LogError("PhotonView: RPC method " + methodName + " does not take " + parameters.Length + " argument(s)");
                        continue;
                    }
                    try
                    {
                        method.Invoke(behaviour, args);
                    }
                    catch (TargetInvocationException e)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                }
            }
            if (found) return;
        }
        Debug.LogError("PhotonView: no [PunRPC] method " + methodName + " found");
    }
}

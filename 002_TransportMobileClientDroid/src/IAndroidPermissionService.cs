/*
 * Extends the shared permission service with an Android callback, through which the platform's
 * permission results (request code, permissions and grant results) are passed back in.
 */
using System;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Java.IO;
using TransportMobileClient.Annotations;
using TransportMobileClient.Services;
using TransportMobileClient.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using AndroidPermission = Android.Content.PM.Permission;
using Exception = System.Exception;
using ILogger = NLog.ILogger;

namespace TransportMobileClient.Droid
{
    internal interface IAndroidPermissionService : IPermissionService
    {
        void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults);
    }
}

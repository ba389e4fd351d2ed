/*
 * Declares the callback type that receives a Notification object.
 */
using UnityEngine;
using common;

namespace common
{
    public delegate void NotificationCallback(Notification notification);
}

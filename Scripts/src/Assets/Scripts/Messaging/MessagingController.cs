using System;
using System.Collections.Generic;
using System.IO;
using Assets.Scripts.Trainings.Controllers;
using UnityEngine;

namespace Assets.Scripts.Messaging
{
    /// <summary>
    /// Messages from the scripts to the desktop app that hosts them.
    /// </summary>
    public class MessagingController : MonoBehaviour
    {
        public RouteTrainingController routeTrainingController;

        /// <summary>
        /// Where the messages go, one line each: the type, a space, the JSON.
        /// </summary>
        public TextWriter output = Console.Out;

        private readonly Dictionary<string, DateTime> lastSend = new Dictionary<string, DateTime>();

        public void Send(string type, string json)
        {
            lastSend[type] = DateTime.UtcNow;
            output.WriteLine(type + " " + json);
        }

        /// <summary>
        /// Seconds since a message of this type was last sent; MaxValue if none was.
        /// </summary>
        public double IntervalFromLastMessageSend(string type)
        {
            if (!lastSend.TryGetValue(type, out var time))
                return double.MaxValue;
            return DateTime.UtcNow.Subtract(time).TotalSeconds;
        }

        public void Quit()
        {
            Application.Quit();
        }
    }
}

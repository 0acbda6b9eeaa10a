/*
 * Holds a data payload together with a flag saying whether it is complete.
 */
#region Include directives

using AppTrainer.Controls;
using AppTrainer.Tools;
using AppTrainer.Interfaces;
using System;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using Plugin.Settings;
using Xamarin.Forms;
using AppTrainer.Configuration;

#endregion

namespace AppTrainer.DataController
{
    public class DataReceivedEventArgs
    {
        public bool IsComplete { get; set; }
        /// <summary>
        /// Typed as Object, so receivers must cast it to the type they expect.
        /// </summary>
        public Object Data { get; set; }
    }

}

/*
 * Stand-in for EasyHook's RemoteHooking: the IPC helpers do the real work over .NET Remoting's
 * IpcChannel (between processes, also under Mono); Inject is a plain stand-in that loads the entry
 * point library into the calling process instead of the target one, constructs its IEntryPoint with
 * (context, pass-through arguments) and calls Run with the same arguments on its own thread, as
 * EasyHook does inside the target.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Threading;

namespace EasyHook
{
    /// <summary>
    /// Injection and IPC between the controller and the injected library.
    /// </summary>
    public static class RemoteHooking
    {
        /// <summary>
        /// What the injected library learns about the process that injected it.
        /// </summary>
        public interface IContext
        {
            /// <summary>
            /// Process id of the injecting (host) process.
            /// </summary>
            int HostPID { get; }
        }

        /// <summary>
        /// The context handed to the entry point.
        /// </summary>
        private class Context : IContext
        {
            public int HostPID { get; set; }
        }

        /// <summary>
        /// The client channel of this process, registered on the first connect.
        /// </summary>
        private static IpcClientChannel _clientChannel;

        /// <summary>
        /// Serves TRemoteObject as a well-known object on an IPC channel. A null or empty channel name
        /// is replaced by a new unique one, handed back through channelName.
        /// </summary>
        public static IpcServerChannel IpcCreateServer<TRemoteObject>(ref string channelName, WellKnownObjectMode objectMode)
            where TRemoteObject : MarshalByRefObject
        {
            if (string.IsNullOrEmpty(channelName))
                channelName = Guid.NewGuid().ToString("N");

            var properties = new Hashtable { ["name"] = channelName, ["portName"] = channelName };
            var provider = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full };
            var channel = new IpcServerChannel(properties, provider);
            // The channel listens from its construction. Mono names every IPC server channel "unix",
            // and only one channel of a name registers; the objects served are the same on all.
            if (ChannelServices.GetChannel(channel.ChannelName) == null)
                ChannelServices.RegisterChannel(channel, false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(TRemoteObject), channelName, objectMode);
            return channel;
        }

        /// <summary>
        /// Connects to the object served under channelName and returns its proxy.
        /// </summary>
        public static TRemoteObject IpcConnectClient<TRemoteObject>(string channelName)
            where TRemoteObject : MarshalByRefObject
        {
            lock (typeof(RemoteHooking))
            {
                if (_clientChannel == null)
                {
                    var properties = new Hashtable { ["name"] = "EasyHook client " + Guid.NewGuid().ToString("N") };
                    _clientChannel = new IpcClientChannel(properties, new BinaryClientFormatterSinkProvider());
                    ChannelServices.RegisterChannel(_clientChannel, false);
                }
            }

            return (TRemoteObject)Activator.GetObject(typeof(TRemoteObject), "ipc://" + channelName + "/" + channelName);
        }

        /// <summary>
        /// Loads the library (the one matching this process's bitness) into the calling process,
        /// constructs its IEntryPoint with (context, passThruArgs) and calls Run with the same
        /// arguments on a new thread. Returns once the entry point is constructed.
        /// </summary>
        public static void Inject(int targetPID, string libraryPath_x86, string libraryPath_x64, params object[] passThruArgs)
        {
            var assembly = Assembly.LoadFrom(IntPtr.Size == 4 ? libraryPath_x86 : libraryPath_x64);
            var entryPointType = assembly.GetTypes().First(t => typeof(IEntryPoint).IsAssignableFrom(t) && !t.IsAbstract);
            var arguments = new object[] { new Context { HostPID = Process.GetCurrentProcess().Id } }.Concat(passThruArgs).ToArray();

            var entryPoint = Activator.CreateInstance(entryPointType, arguments);
            var run = entryPointType.GetMethod("Run", arguments.Select(a => a is IContext ? typeof(IContext) : a.GetType()).ToArray());

            var thread = new Thread(() =>
            {
                try
                {
                    run.Invoke(entryPoint, arguments);
                }
                catch (TargetInvocationException exception)
                {
                    // EasyHook reports a failing Run to the host instead of ending the target.
                    Console.Error.WriteLine("EasyHook: Run failed: " + exception.InnerException);
                }
            }) { IsBackground = true, Name = "EasyHook entry point" };
            thread.Start();
        }
    }
}

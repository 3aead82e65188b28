using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using TalvoNix.x86Services.Common;

namespace TalvoNix.x86Services.Server
{
public class x86ServerSession
{
	// map of assembly full names and their pathes
	private static Dictionary <string, string> mAssemblyPaths = null;


	public static void Main (string[] cmdLineArgs)
	{
		// it gets pipe name as a command line argument
		if ( cmdLineArgs.Length < 1 ) {
			return;
		}
		string pipeName = cmdLineArgs [0];
		if ( string.IsNullOrEmpty(pipeName) ) {
			return;
		}

		try {
			AppDomain.CurrentDomain.AssemblyResolve +=
				new ResolveEventHandler (CurrentDomain_AssemblyResolve);

			// connects to the named pipe
			using ( NamedPipeClientStream clientStream = new NamedPipeClientStream (
					        ".", pipeName, PipeDirection.InOut, PipeOptions.WriteThrough) )
			{
				using ( BinaryWriter writer = new BinaryWriter (clientStream) ) {
					using ( BinaryReader reader = new BinaryReader (clientStream) ) {

						clientStream.Connect ();
						while ( clientStream.IsConnected ) {

							// reads and deserializes input data
							byte[] serializedAssemblyPaths = null;
							byte[] serializedDelegate = null;
							byte[] serializedArguments = null;
							try {
								if ( reader.ReadBoolean () ) {
									int assemblyPathsLen = reader.ReadInt32 ();
									serializedAssemblyPaths = reader.ReadBytes (assemblyPathsLen);
								}

								int delegateLen = reader.ReadInt32 ();
								serializedDelegate = reader.ReadBytes (delegateLen);

								int argumentsLen = reader.ReadInt32 ();
								serializedArguments = reader.ReadBytes (argumentsLen);
							} catch ( EndOfStreamException ) {
								break;
							} catch ( ObjectDisposedException ) {
								break;
							}

							// gets any exceptions if occurs
							object executionResult = null;
							try {
								// deserializes assembly full names and their pathes map
								if ( serializedAssemblyPaths != null ) {
									mAssemblyPaths = ( Dictionary <string, string> )x86Utility.DeserializeObject (serializedAssemblyPaths);
								}

								// deserialize calling delegate
								Delegate callingDelegate = ( Delegate )x86Utility.DeserializeObject (serializedDelegate);

								// deserializes calling method arguments
								object[] arguments = ( object[] )x86Utility.DeserializeObject (serializedArguments);

								// executes the message via calling delegate with arguments
								executionResult = callingDelegate.DynamicInvoke (arguments);
							} catch ( Exception ex ) {
								// gets TargetInvocationException inner exception
								executionResult = GetResultException (ex);
							}

							// serializes result
							byte[] serializedResult = null;
							if ( executionResult != null ) {
								try {
									serializedResult = x86Utility.SerializeObject (executionResult);
								} catch ( Exception ex ) {
									executionResult = GetResultException (ex);
									serializedResult = x86Utility.SerializeObject (executionResult);
								}
							}

							// sends the back result
							writer.Write ( ( serializedResult == null ) ? 0 : serializedResult.Length );
							if ( serializedResult != null ) {
								writer.Write (serializedResult);
							}
							// Pipes on Unix (Mono) cannot wait for the reader to drain them; what was written
							// is already delivered there, so the session goes on with the next call.
							try {
								clientStream.WaitForPipeDrain ();
							} catch ( PlatformNotSupportedException ) {
							}
						}
					}
				}
			}
		} catch ( Exception ex ) {
			Console.WriteLine (ex);
		}
	}


	private static Assembly CurrentDomain_AssemblyResolve (object sender, ResolveEventArgs args)
	{
		if ( mAssemblyPaths == null ) {
			return null;
		}

		string path;
		if ( !mAssemblyPaths.TryGetValue (args.Name, out path) || string.IsNullOrEmpty (path) ) {
			return null;
		}
		return Assembly.LoadFile (path);
	}


	// gets TargetInvocationException inner exception
	private static Exception GetResultException (Exception ex)
	{
		if ( ex is TargetInvocationException ) {
			ex = ex.InnerException;
		}

		// gets pure exception(only message) if it is not serializable
		if ( !ex.GetType ().IsDefined (typeof ( SerializableAttribute ), false) ) {
			ex = new Exception (ex.Message);
		}

		return ex;
	}
}
}

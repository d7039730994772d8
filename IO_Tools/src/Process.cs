/*
 * Runs a connection's helper executable and reads its stdout as lines: a four-letter operation, a
 * space, status 06 or 15, then text or spaced hex data. Start launches the helper and waits for a
 * PROC 06 line. An exit or any stderr line goes to HandleCrash, which restarts the helper unless
 * Stop set Killed. WriteBuffer sends hex lines on stdin, waits for the SEND reply and can collect
 * RECV data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IO_Tools.ConnectionTypes;

namespace IO_Tools {
	public enum SubprocessState {
		NotRunning,
		Initialized,
		Starting,
		Started,
		Crashed,
		Killed,
		EncounteredError
	}


	public delegate void ProcessDataReceivedEventHandler(object Sender, ProcessDataReceivedEventArgs Args);
	public class ProcessDataReceivedEventArgs : EventArgs {
		public byte[] Buffer = new Byte[0];
	}
	public delegate void ProcessStateChangedEventHandler(object Sender, ProcessStateChangedEventArgs Args);
	public class ProcessStateChangedEventArgs : EventArgs {
		public SubprocessState State;
		public string Message;
	}

	public class Process {
		public event ProcessDataReceivedEventHandler DataReceived;
		public event ProcessStateChangedEventHandler StateChange;
		/// <summary>
		/// When null, every RECV line is raised as its own event; otherwise bytes build up in
		/// CurrentBuffer and are raised at each delimiter, which is left out.
		/// </summary>
		protected byte? DataDelimiter = null;
		public IConnectionType Connection;
		private System.Diagnostics.Process? Subprocess;
		private Byte[] CurrentBuffer = new byte[0];
		private bool AwaitWriteResponse = false;
		private SubprocessState CurrentState = SubprocessState.Initialized;
		protected bool HasOwnProcess = false;
		private string LastError = "";
		private DateTime LastCrash = DateTime.Now;
		/// <summary>
		/// Holds the helper whose crash was already handled, so its later stderr lines and its exit
		/// don't restart it again.
		/// </summary>
		private Object? CrashedProcess = null;
		public async Task Start() {
			try {
				if (HasOwnProcess) {
					return;
				}
				UpdateCurrentState(SubprocessState.Starting);
				// Resetting here means a crash within five seconds of this start waits before the
				// next start.
				LastCrash = DateTime.Now;
				var StartupInfo = Connection.GetProcess();
				StartupInfo.WindowStyle = ProcessWindowStyle.Hidden;
				StartupInfo.RedirectStandardError = true;
				StartupInfo.RedirectStandardInput = true;
				StartupInfo.RedirectStandardOutput = true;
				int Pid = System.Diagnostics.Process.GetCurrentProcess().Id;
				StartupInfo.ArgumentList.Add($"-w={Pid.ToString()}");
				Subprocess = new System.Diagnostics.Process();
				Subprocess.StartInfo = StartupInfo;
				Subprocess.Exited += HandleCrash!;
				Subprocess.ErrorDataReceived += HandleErrorData!;
				Subprocess.OutputDataReceived += HandleOutputData!;
				Subprocess.Start();
				Subprocess.BeginOutputReadLine();
				Subprocess.BeginErrorReadLine();
				// Polls every 100 ms until a PROC 06 line sets Started, or a 15 status or the
				// crash path sets Crashed.
				while (!CurrentState.Equals(SubprocessState.Started) && !CurrentState.Equals(SubprocessState.Crashed)) {
					await Task.Delay(100);
				}
			} catch (Exception Error) {
				LastError = Error.Message;
				// A failed launch runs the crash path on a new thread, because HandleCrash may
				// sleep five seconds and then call Start; a null sender skips the once-per-helper
				// check.
				var CrashThread = new Thread(new ThreadStart(() => {
					HandleCrash(null, null);
				}));
				CrashThread.Start();
			}
		}

		private void UpdateCurrentState(SubprocessState NewState) {
			UpdateCurrentState(NewState, "");
		}
		private void UpdateCurrentState(SubprocessState NewState, string Message) {
			CurrentState = NewState;
			StateChange?.Invoke(this, new ProcessStateChangedEventArgs() {
				State = CurrentState,
				Message = Message
			});
		}

		private void HandleCrash(Object Sender, EventArgs Args) {
			// Stop has been called, so the helper stays down.
			if (CurrentState.Equals(SubprocessState.Killed)) { return; }
			// Every stderr line of a helper and the end of its stderr come here: only the first of
			// them for the running helper restarts it.
			if (Sender != null && (Sender != Subprocess || Interlocked.Exchange(ref CrashedProcess, Sender) == Sender)) { return; }
			var CrashDelta = DateTime.Now - LastCrash;
			LastCrash = DateTime.Now;
			UpdateCurrentState(SubprocessState.Crashed, LastError);
			// Example: a crash 2 s after the last start or crash sleeps 5000 ms first, while one
			// after 10 s restarts at once.
			if (CrashDelta.TotalSeconds < 5) {
				Thread.Sleep(5000);
			}
			if (CurrentState.Equals(SubprocessState.Killed)) { return; }
			// This call is not awaited, so the restart runs on this thread only up to its first
			// wait.
			Start();
		}

		private void HandleErrorData(Object Sender, DataReceivedEventArgs Args) {
			// The helper is killed on its first stderr line; a failed kill, as for a helper that
			// has already exited, is ignored.
			try {
				((System.Diagnostics.Process)Sender).Kill();
			} catch (Exception Err) {

			}
			LastError = Args.Data ?? "";
			HandleCrash(Sender, null);
		}

		private void HandleOutputData(Object Sender, DataReceivedEventArgs Args) {
			if (AwaitWriteResponse) { return; }
			string Out = Args.Data ?? "";
			// Shorter than "OPER SS" carries no status.
			if (Out.Length < 7) { return; }
			// Example: RECV 06 1B 06 gives operation RECV, status 06 and data 1B, 06; PROC 15 msg
			// gives the error msg.
			var Operation = Out.Substring(0, 4);
			Out = Out.Substring(5); // Erase the operation prefix
			var Success = true;
			var ParsedData = new Byte[0];
			var Error = "";
			switch (Out.Substring(0, 2)) {
				case "06":
					Success = true;
					ParsedData = Out.Length > 3 ? Convert.HexStringToBytes(Out.Substring(3)) : new Byte[0];
					break;
				case "15":
					Success = false;
					Error = Out.Length > 3 ? Out.Substring(3) : "";
					break;
			}
			if (!Success) {
				// A 15 status only reports Crashed with its text; it neither kills nor restarts
				// the helper.
				UpdateCurrentState(SubprocessState.Crashed, Error);
				return;
			}
			// PROC only counts while Starting; a later PROC line is dropped.
			if (Operation == "PROC" && CurrentState.Equals(SubprocessState.Starting)) {
				UpdateCurrentState(SubprocessState.Started);
				return;
			}
			if (Operation == "RECV") {
				if (DataDelimiter == null) {
					DataReceived?.Invoke(Sender, new ProcessDataReceivedEventArgs() {
						Buffer = ParsedData,
					});
					return;
				}

				foreach (var Byte in ParsedData) {
					if (Byte == DataDelimiter) {
						DataReceived?.Invoke(Sender, new ProcessDataReceivedEventArgs() {
							Buffer = CurrentBuffer,
						});
						CurrentBuffer = new byte[0];
						continue;
					}
					CurrentBuffer = CurrentBuffer.Concat([Byte]).ToArray();
				}
			}
		}

		/// <summary>
		/// Accepts byte[], byte, int (its significant bytes, most significant first: 0x1B gives 1B,
		/// 0x642 gives 06 42) and string (ASCII-encoded) in order; any other type is silently
		/// skipped, and a null item throws.
		/// </summary>
		public static byte[] Combine(params Object[] Input) {
			var CombinedData = new MemoryStream();
			var FinalMemoryWriter = new BinaryWriter(CombinedData);

			foreach (var Item in Input) {
				if (Item.GetType() == typeof(Byte[])) {
					byte[] ParsedItem = (byte[])Item;
					FinalMemoryWriter.Write(ParsedItem);
				} else if (Item.GetType() == typeof(Byte)) {
					byte ParsedItem = (byte)Item;
					FinalMemoryWriter.Write([ParsedItem]);
				} else if (Item.GetType() == typeof(int)) {
					int Value = (int)Item;
					// For zero all bytes are skipped, so DefaultIfEmpty writes one 00; a negative
					// value keeps all four bytes, so -1 gives FF FF FF FF.
					byte[] ParsedItem = new[] { (byte)(Value >> 24), (byte)(Value >> 16), (byte)(Value >> 8), (byte)Value }.SkipWhile(x => x == 0).DefaultIfEmpty((byte)0).ToArray();
					FinalMemoryWriter.Write(ParsedItem);
				} else if (Item.GetType() == typeof(string)) {
					string ParsedItem = (string)Item;
					FinalMemoryWriter.Write(Convert.PlainTextToBytes(ParsedItem));
				}
			}
			FinalMemoryWriter.Flush();
			return CombinedData.ToArray();
		}

		public async Task<byte[]> WriteBuffer(byte[] Buffer) {
			return await WriteBuffer(Buffer, 0, 0);
		}

		public async Task<byte[]> WriteBuffer(byte[] Buffer, int AwaitBytes, int AwaitTimeout) {
			return await WriteBuffer(Buffer, AwaitBytes, AwaitTimeout, null);
		}

		public async Task<byte[]> WriteBuffer(byte[] Buffer, int AwaitBytes, int AwaitTimeout, byte? TerminationByte) {
			if (Subprocess == null) { return new byte[0]; }
			int AwaitTries = 0;
			// Waits up to 10 tries of 250 ms, 2.5 s in all, for Started; otherwise it returns
			// empty and nothing is written.
			while (CurrentState != SubprocessState.Started) {
				if (AwaitTries == 10) { return new byte[0]; }
				AwaitTries++;
				await Task.Delay(250);
			}

			var WriteTaskCompletionSource = new TaskCompletionSource<bool>();
			DataReceivedEventHandler WriteAwaiter = null!;
			WriteAwaiter = (object Sender, DataReceivedEventArgs Args) => {
				// Waits for the helper's SEND line; device data (RECV) arriving first is not the
				// answer. A reply other than "SEND 06", or the helper's end, counts as not
				// delivered.
				if (Args.Data != null && !Args.Data.StartsWith("SEND")) { return; }
				WriteTaskCompletionSource.TrySetResult(Args.Data?.StartsWith("SEND 06") == true);
				((System.Diagnostics.Process)Sender).OutputDataReceived -= WriteAwaiter;
			};

			var AwaitResponse = new byte[0];
			var AwaitTaskCompletionSource = new TaskCompletionSource();

			DataReceivedEventHandler ResponseAwaiter = null!;
			ResponseAwaiter = (object Sender, DataReceivedEventArgs Args) => {
				var Out = Args.Data ?? "";
				if (Out.Length < 4) { return; }
				if (Out.Substring(0, 4) != "RECV" || Out.Length < 7) { return; }
				// Drops RECV 06, so RECV 06 1B 06 leaves 1B 06 with a leading space, which hex
				// parsing removes.
				Out = Out.Substring(7);
				var OutArray = Convert.HexStringToBytes(Out);
				AwaitResponse = AwaitResponse.Concat(OutArray).ToArray();
				// Finishes once the total reaches AwaitBytes or this line holds the termination
				// byte; for example, AwaitBytes 4 with two-byte lines finishes on the second line.
				if (AwaitResponse.Length < AwaitBytes && (TerminationByte == null || OutArray.Contains(TerminationByte!.GetValueOrDefault()) == false)) { return; }
				((System.Diagnostics.Process)Sender).OutputDataReceived -= ResponseAwaiter;
				AwaitTaskCompletionSource.TrySetResult();
			};

			// The device may answer before the helper prints its SEND line, so the answer is listened
			// for before the write.
			if (AwaitBytes != 0) { Subprocess.OutputDataReceived += ResponseAwaiter; }
			var HexWriteString = Convert.BytesToHexString(Buffer);
			Subprocess.OutputDataReceived += WriteAwaiter;
			Subprocess.StandardInput.WriteLine(HexWriteString);
			Subprocess.StandardInput.Flush();
			var Delivered = await WriteTaskCompletionSource.Task;
			if (!Delivered) {
				// An undelivered write drops the answer listener and retries the whole write,
				// which waits for Started again.
				Subprocess.OutputDataReceived -= ResponseAwaiter;
				return await WriteBuffer(Buffer, AwaitBytes, AwaitTimeout, TerminationByte);
			}
			if (AwaitBytes == 0) { return new byte[0]; }

			// After AwaitTimeout milliseconds the wait ends with whatever was collected, which may
			// be shorter than AwaitBytes.
			var AwaitCancellationToken = new CancellationTokenSource(AwaitTimeout);
			AwaitCancellationToken.Token.Register(() => {
				// Stop may have set Subprocess to null by then; the catch keeps the callback from
				// throwing.
				try {
					Subprocess.OutputDataReceived -= ResponseAwaiter;
					AwaitTaskCompletionSource.TrySetResult();
				} catch (Exception Err) {

				}
			});

			await AwaitTaskCompletionSource.Task;
			return AwaitResponse;
		}

		public void Stop() {
			if (Subprocess == null) { return; }
			// Killed is set before the kill so that the Exited handler does not restart the
			// helper.
			UpdateCurrentState(SubprocessState.Killed);
			Subprocess.Kill();
			Subprocess = null;
		}

		public static void AttachToPid(int Pid) {
			new Thread(new ThreadStart(() => {
				while (true) {
					if (!System.Diagnostics.Process.GetProcesses().Any(Process => Process.Id == Pid)) {
						Environment.Exit(0);
					}
					Thread.Sleep(2500);
				}
			})).Start();
		}

		public static void KillAllIOProcesses() {
			// Matches by name prefix alone, so any process named IO_ is killed, not only the ones
			// this class started.
			foreach (var Process in System.Diagnostics.Process.GetProcesses().Where(Process => Process.ProcessName.StartsWith("IO_")).ToArray()) {
				Process.Kill();
			}
		}
	}
}

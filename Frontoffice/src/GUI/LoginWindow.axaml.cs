/*
 * Lets a user pick an account from the grid and sign in with a four-digit PIN typed on on-screen
 * buttons or the keyboard, or by scanning an employee barcode; the window closes with the account
 * id, or null when cancelled. After construction, one of the chainable setup methods (ManagerOnly,
 * LockWindow, AllAccounts) must be called, because they set the filter flags and then fill the
 * grid. Digits collect in CurrentInput, which is mirrored by four icons, and the fourth digit
 * submits the input. PINCodeStage runs a small state machine: 0 checks the PIN, 1 takes a new PIN
 * and 2 confirms and saves it.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using AvaloniaTools;
using Material.Icons;
using Material.Icons.Avalonia;
using Platform;
using Platform.GUI.Messages;
using CheckoutCore;
using CheckoutCore.DAO;

namespace Frontoffice.GUI
{
	public partial class LoginWindow : WindowHelper
	{
		/// <summary>
		/// Grid of LoginEmployeeRecord rows; SelectedItem is the account that every PIN entry is
		/// checked against.
		/// </summary>
		public DataGrid Results;
		/// <summary>
		/// 0 = verify the PIN, 1 = first entry of a new PIN, 2 = repeat it to confirm; only
		/// EnterInput changes it.
		/// </summary>
		int PINCodeStage = 0;
		Button Cancel;

		/// <summary>
		/// Set by the setup methods before FillAccountList runs, and read by GetAccounts and by the
		/// barcode handler.
		/// </summary>
		bool IsManagerOnly { get; set; } = false;
		bool IsLockWindow { get; set; } = false;
		// Starts empty: a leftover text here counted as typed digits, so the first key press
		// submitted it as a PIN.
		string CurrentInput { get; set; } = "";
		/// <summary>
		/// Holds the stage-1 entry so that stage 2 can compare against it.
		/// </summary>
		string FirstPINCode = "";

		public LoginWindow()
		{
			InitializeComponent();

			Results = FindElement<DataGrid>("Accounts");
			Cancel = FindElement<Button>("Cancel");
			InstallSyncDatabaseHandlers();
		}

		public LoginWindow ManagerOnly()
		{
			IsManagerOnly = true;
			FillAccountList();
			return this;
		}

		/// <summary>
		/// Lists the signed-in account first and preselects it, so the lock screen opens on that
		/// account.
		/// </summary>
		public LoginWindow LockWindow()
		{
			IsLockWindow = true;
			FillAccountList();
			Results.SelectedIndex = 0;

			return this;
		}

		public LoginWindow Cancelable()
		{
			Cancel.IsVisible = true;
			return this;
		}

		public LoginWindow AllAccounts()
		{
			FillAccountList();
			return this;
		}


		/// <summary>
		/// In lock mode with current account 5 and managers 5 and 7, the loop adds only 7, and the
		/// tail then builds [5, SEPARATOR, 7].
		/// </summary>
		List<LoginEmployeeRecord> GetAccounts()
		{
			CurrentStateObject State = CurrentState.FetchCurrentState();
			int CurrentAccountId = State.AccountId;

			AccountsDAO? CurrentAccount = null;
			List<LoginEmployeeRecord> Accounts = new List<LoginEmployeeRecord>();

			foreach (AccountsDAO Account in CheckoutCore.Accounts.FetchAccounts().FetchAll<AccountsDAO>())
			{
				// Without either flag every account is listed; otherwise only managers are listed,
				// and lock mode also skips the current account because the tail adds it.
				if ((!IsLockWindow && !IsManagerOnly) || Account.account_levels.Contains("MANAGER"))
					if (!IsLockWindow || CurrentAccountId != Account.account_accountId)
						Accounts.Add(new LoginEmployeeRecord() { type = "RECORD", account = Account });

				if (CurrentAccountId == Account.account_accountId)
					CurrentAccount = Account;
			}

			if (IsLockWindow)
			{
				Accounts.Insert(0, new LoginEmployeeRecord() { type = "RECORD", account = CurrentAccount });

				// The separator is added only when other accounts follow the current one.
				if (Accounts.Count >1)
					Accounts.Insert(1, new LoginEmployeeRecord() { type = "SEPARATOR" });
			}

			return Accounts;
		}

		/// <summary>
		/// On failure an alert is shown and the grid keeps its previous items.
		/// </summary>
		void FillAccountList()
		{
			try
			{ Results.ItemsSource = GetAccounts(); }
			catch (Exception Exception)
			{ CreateWindow<Alert>().WithException(Exception).ShowDialog(this); }
		}

		/// <summary>
		/// Press-and-hold: holding for 2.5 s forces a sync, and a shorter press runs a normal sync.
		/// The shared Waiting flag lets only one of the two paths fire per press. The final true
		/// makes the handlers run even when the button has already handled the event.
		/// </summary>
		public void InstallSyncDatabaseHandlers()
		{
			bool Waiting = true;
			Button Element = FindElement<Button>("SyncDatabase");

			Element.AddHandler(InputElement.PointerPressedEvent, (Object Sender, PointerPressedEventArgs EventArgs) =>
			{
				Waiting = true;

				// Runs the timer on a separate thread and hands SyncDatabase to the UI thread,
				// because it opens windows.
				new Thread(() => { Thread.Sleep(2500);
					if (Waiting)
					{
						Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() => SyncDatabase(true));
						Waiting = false;
					}
				}).Start();
			}, RoutingStrategies.Direct | RoutingStrategies.Bubble, true);

			// A release before the timer ends clears Waiting, so the timer then does nothing.
			Element.AddHandler(InputElement.PointerReleasedEvent, (Object Sender, PointerReleasedEventArgs EventArgs) =>
			{
				if (Waiting)
				{
					Waiting = false;
					SyncDatabase(false);
				}
			}, RoutingStrategies.Direct | RoutingStrategies.Bubble, true);
		}

		/// <summary>
		/// Refills the grid afterwards so that synced accounts and PINs appear.
		/// </summary>
		async void SyncDatabase(bool Force)
		{
			await DatabaseSynchronisation.SyncDatabaseWithWindow(Force, this);
			FillAccountList();
		}

		public void AccountSelectionChanged(object Sender, SelectionChangedEventArgs Args)
		{
			// In lock mode row 1 is the separator, so choosing it snaps back to the current
			// account.
			if (IsLockWindow && Results.SelectedIndex == 1)
			{ Results.SelectedIndex = 0; return; }

			// Switching account discards any digits already typed.
			ClearInput(Sender, null!);
		}


		public void AddTagToInput(object Sender, RoutedEventArgs Args)
		{
			AddTextToInput(((Button)Sender).Tag.ToString());
		}

		/// <summary>
		/// With "123" entered, adding "7" gives length 4 and submits "1237".
		/// </summary>
		public void AddTextToInput(string Text)
		{
			CurrentInput += Text;
			UpdatePasscode4();

			if (CurrentInput.Length >= 4)
				EnterInput(null, null);
		}

		public void BackspaceInput(object Sender, RoutedEventArgs Args) 
		{
			if (CurrentInput.Length > 0)
			{
				CurrentInput = CurrentInput.Substring(0, CurrentInput.Length - 1);
				UpdatePasscode4();
			}
		}

		public void ClearInput(object Sender, RoutedEventArgs Args)  { CurrentInput = ""; UpdatePasscode4(); }

		public async void EnterInput(object Sender, RoutedEventArgs Args)
		{
			// Takes a copy and clears the input before any await, so the dots reset before a
			// dialog opens.
			string EnteredPINCode = CurrentInput;
			ClearInput(Sender, Args);

			LoginEmployeeRecord SelectedAccount = (LoginEmployeeRecord) Results.SelectedItem!;

			switch (PINCodeStage)
			{
				case 1: FirstPINCode = EnteredPINCode; PINCodeStage = 2; break;
				case 2:
					if (EnteredPINCode.Equals(FirstPINCode))
					{
						try
						{
							// The server is updated first and the local record second; if the
							// request throws, the local PIN stays unchanged and an alert is shown.
							// Either way the window then closes with the account id.
							await PlatformAPI.Request("updateAccountPINCode", new() { SelectedAccount.account!.account_accountId, EnteredPINCode });

							Accounts.UpdatePINCode(SelectedAccount.account!.account_accountId, EnteredPINCode);
							await CreateWindow<Message>().WithMessage(this.FindResource("Login_SetSuccess")!.ToString()!)
										.ShowDialog(this);

						}
						catch (Exception Exception)
						{
							await CreateWindow<Alert>().WithMessage(this.FindResource("Login_SetException")!.ToString()!)
										.WithException(Exception)
										.ShowDialog(this);
						}

						Close(SelectedAccount.account!.account_accountId);
					}
					else
					{
						CreateWindow<Alert>().WithMessage(this.FindResource("Login_SetWrong")!.ToString()!)
								   .ShowDialog(this);

						// On a mismatch both entries must be made again, starting from stage 1.
						PINCodeStage = 1;
						break;
					}
					break;

				default:
					if (EnteredPINCode.Equals(SelectedAccount.account!.account_PINCode))
					{
						// A PIN equal to "0000" is accepted but forces a new PIN: the window stays
						// open at stage 1.
						if (SelectedAccount.account.account_PINCode.Equals("0000"))
						{
							CreateWindow<Message>().WithMessage(this.FindResource("Login_SetCode")!.ToString()!)
										.ShowDialog(this);

							PINCodeStage = 1;
						}
						else Close(SelectedAccount.account.account_accountId);
					}
					else CreateWindow<Alert>().WithMessage(this.FindResource("Login_WrongCode")!.ToString()!)
								   .ShowDialog(this);
					break;
			}
		}


		/// <summary>
		/// Expects Passcode4 to hold at least four MaterialIcon children; with two digits typed,
		/// the first two are marked.
		/// </summary>
		private void UpdatePasscode4()
		{
			StackPanel Element = FindElement<StackPanel>("Passcode4");

			MaterialIcon Emblem1 = (MaterialIcon) Element.Children[0];
			MaterialIcon Emblem2 = (MaterialIcon) Element.Children[1];
			MaterialIcon Emblem3 = (MaterialIcon) Element.Children[2];
			MaterialIcon Emblem4 = (MaterialIcon) Element.Children[3];

			Emblem1.Kind = (CurrentInput.Length >= 1 ? MaterialIconKind.RadioboxMarked : MaterialIconKind.RadioboxBlank);
			Emblem2.Kind = (CurrentInput.Length >= 2 ? MaterialIconKind.RadioboxMarked : MaterialIconKind.RadioboxBlank);
			Emblem3.Kind = (CurrentInput.Length >= 3 ? MaterialIconKind.RadioboxMarked : MaterialIconKind.RadioboxBlank);
			Emblem4.Kind = (CurrentInput.Length >= 4 ? MaterialIconKind.RadioboxMarked : MaterialIconKind.RadioboxBlank);
		}


		public void HandleKeyPressEvent(object Sender, KeyEventArgs Args)
		{
			// With no account selected, keys are ignored and left unhandled.
			if (Results.SelectedIndex == -1)
				return;

			Args.Handled = true;

			switch (Args.Key)
			{
				case Key.D0: case Key.NumPad0: AddTextToInput("0");        break;
				case Key.D1: case Key.NumPad1: AddTextToInput("1");        break;
				case Key.D2: case Key.NumPad2: AddTextToInput("2");        break;
				case Key.D3: case Key.NumPad3: AddTextToInput("3");        break;
				case Key.D4: case Key.NumPad4: AddTextToInput("4");        break;
				case Key.D5: case Key.NumPad5: AddTextToInput("5");        break;
				case Key.D6: case Key.NumPad6: AddTextToInput("6");        break;
				case Key.D7: case Key.NumPad7: AddTextToInput("7");        break;
				case Key.D8: case Key.NumPad8: AddTextToInput("8");        break;
				case Key.D9: case Key.NumPad9: AddTextToInput("9");        break;

				case Key.Enter:               EnterInput(null, null);      break;
				case Key.Back:                BackspaceInput(null, null);  break;
				case Key.Delete: case Key.Escape: ClearInput(null, null);    break;

				// Keys not listed here stay unhandled so that other handlers can still receive
				// them.
				default: Args.Handled = false; break;
			}
		}

		public void DisabledEnter() { EnterInput(null, null); }

		private void CancelLogin(object Sender, RoutedEventArgs E) { Close(null); }

		/// <summary>
		/// Subscribes through the type, so the scanner event outlives the window; unsubscribing on
		/// closing stops a closed window from reacting to scans.
		/// </summary>
		private void BindBarcodeListener(object Sender, EventArgs Args)   { CheckoutCore.Hardware.Implementations.BarcodeScanners.BarcodeScanned += OnBarcodeScanned; }
		private void UnbindBarcodeListener(object Sender, WindowClosingEventArgs Args) { CheckoutCore.Hardware.Implementations.BarcodeScanners.BarcodeScanned -= OnBarcodeScanned; }

		private void OnBarcodeScanned(object Sender, CheckoutCore.Hardware.Implementations.BarcodeScannedEventArgs Args)
		{
			// Only barcodes starting with "269" are handled here; all others are ignored.
			if (! Args.Barcode.StartsWith("269")) return;

			Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () =>
			{

				AccountsDAO Account = Accounts.FetchAccountByBarcode(Args.Barcode);
				int AccountId = Account.account_accountId;

				// An account id of 0 is treated as no match, and in manager-only mode a
				// non-manager card is rejected too.
				if (AccountId == 0 || (IsManagerOnly && !Account.account_levels.Contains("MANAGER")))
				{
					await CreateWindow<Alert>().WithMessage(this.FindResource("ScannedBarcode_Employee_NotFound")!.ToString()!)
								.ShowDialog(this);

					return;
				}

				Close(Account.account_accountId);
			});
		}
	}
}

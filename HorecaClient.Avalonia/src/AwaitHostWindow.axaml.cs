/*
 * Shows a waiting window while one host request runs, then closes itself with the request's JSON
 * result. Callers chain the fluent setters and a WithRequest overload, which starts the request at
 * once on a new thread. The Cancel button and every request share one token source. Cancellation
 * closes the window with -1. A host error first shows an alert, then closes with -1. Set
 * ExceptionMessage before calling WithRequest, because it is read only when an error arrives.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AvaloniaTools;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Newtonsoft.Json.Linq;

namespace HorecaClient.GUI;

public class AwaitHostWindow : WindowHelper {
	public string AwaitMessage { get; set; } 
	public string? ExceptionMessage { get; set; } 
	
	private readonly  CancellationTokenSource		TokenSource = new CancellationTokenSource();


	public AwaitHostWindow() {
		AvaloniaXamlLoader.Load(this);
	}

	/// <summary>
	/// Shorter overloads fill in a Timeout of 0 and an empty JObject for Parameters.
	/// </summary>
	public AwaitHostWindow WithRequest(HorecaHostDetails Host, string Endpoint, HostRequestMethod Method) => WithRequest(Host, Endpoint, Method, 0);

	public AwaitHostWindow NonCancellable() {
		base.FindElement<Button>("CancelButton").IsVisible = false;
		
		return this;
	}

	public AwaitHostWindow WithRequest(HorecaHostDetails Host, string Endpoint, HostRequestMethod Method, int Timeout) => WithRequest(Host, Endpoint, Method, new JObject(), Timeout);
	public AwaitHostWindow WithRequest(HorecaHostDetails Host, string Endpoint, HostRequestMethod Method, object Parameters) => WithRequest(Host, Endpoint, Method, Parameters, 0);

	public AwaitHostWindow WithRequest(HorecaHostDetails Host, string Endpoint, HostRequestMethod Method, object Parameters, int Timeout) {
		// The thread ends at the first await, so every UI step is marshalled through
		// Dispatcher.UIThread.
		new Thread(async () => {
			try {
				JToken	Response = await HorecaHostConnection.HostRequest(Host, Endpoint, Method, Parameters, Timeout, TokenSource.Token);
				
				// The window closes for any response except the integer -1, for example an object
				// or the integer 5.
				if (Response.Type != JTokenType.Integer || Response.ToObject<int>() != -1)
					Dispatcher.UIThread.InvokeAsync(() => Close(Response));
			} catch (HostException Exception) {
				// A host error is shown over this window, which then closes with -1.
				Dispatcher.UIThread.InvokeAsync(async () => {
					await CreateWindow<Platform.GUI.Messages.Alert>().WithMessage(ExceptionMessage ?? Exception.Message).WithException(Exception).ShowDialog(this);
					Close(JToken.Parse("-1"));
				});
			} catch (TaskCanceledException) {
				Dispatcher.UIThread.InvokeAsync(() => {
					Close(JToken.Parse("-1"));
				});
			}
		}).Start();
		
		return this;
	}
	
	public AwaitHostWindow WithExceptionMessage(string Message) {
		ExceptionMessage = Message;
		
		return this;
	}

	public AwaitHostWindow WithRequestMessage(string Message) {
		AwaitMessage = Message;
		
		return this;
	}

	/// <summary>
	/// Cancels the token given to every request this window has started.
	/// </summary>
	void CancelRequest(object Sender, RoutedEventArgs Args) {
		TokenSource.Cancel();
	}
}

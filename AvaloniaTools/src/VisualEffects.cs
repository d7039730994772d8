/*
 * Fades a visual's Opacity in or out: a background task posts a small Opacity step to the UI
 * thread every 10 ms and reads the result back into a shared local until opacity reaches 1 or 0.
 * The overloads without a duration use 500 ms.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace AvaloniaTools
{
    public class VisualEffects
    {
        public static async Task FadeIn(Visual Element)
        {
            await VisualEffects.FadeIn(Element, 500);
        }

        /// <summary>
        /// Make fading IN effect
        /// </summary>
        public static async Task FadeIn(Visual Element, int Milliseconds)
        {
            Task Task = new Task(() =>
            {
                double CurrentOpacity = 0;
                
                // InvokeAsync only queues this read, so the loop may first test the starting value
                // of 0 rather than the element's opacity.
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    CurrentOpacity = Element.Opacity;
                });
                
                while (CurrentOpacity < 1)
                {
                    Dispatcher.UIThread.InvokeAsync(() =>
                    {
                            // The step is 1 over Milliseconds/10 in integer division: 500 ms gives
                            // 50 steps of 0.02, about 10 ms apart, so the fade takes roughly the
                            // requested time.
                            Element.Opacity += 1d / (Milliseconds / 10);
                            CurrentOpacity = Element.Opacity;
                    });
                    
                    Thread.Sleep(10);
                }
            });
            
            Task.Start();
            // Completes when the background loop ends; the token never cancels.
            await Task.WaitAsync(CancellationToken.None);
        }
        
        public static async Task FadeOut(Visual Element)
        {
            await VisualEffects.FadeOut(Element, 500);
        }
        
        /// <summary>
        /// Make fading OUT effect
        /// </summary>
        public static async Task FadeOut(Visual Element, int Milliseconds)
        {
            Task Task = new Task(() =>
            {
                double CurrentOpacity = 1;
                
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    CurrentOpacity = Element.Opacity;
                });
            
                while (CurrentOpacity > 0)
                {
                    Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        Element.Opacity -= 1d / (Milliseconds / 10);
                        CurrentOpacity = Element.Opacity;
                    });
                    
                    Thread.Sleep(10);
                }
            });
            
            Task.Start();
            await Task.WaitAsync(CancellationToken.None);
        }
    }
}

/*
 * A text box that shows the description of the article whose id is held in ArticleId, and lets the
 * user pick another article through a modal search window. Releasing the pointer on the box opens
 * that dialog over the nearest enclosing WindowHelper. A chosen id is written to ArticleId, and
 * the property's change handler then fetches the article and refreshes the text. Each box keeps at
 * most one search dialog open at a time.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Styling;
using AvaloniaTools;
using CheckoutCore;
using CheckoutCore.DAO;
using ArticlesDAO = CheckoutCore.DAO.ArticlesDAO;

namespace Frontoffice
{
    public class ArticleSearchBox : TextBox
    {
        public static readonly StyledProperty<int> ArticleIdProperty =
            AvaloniaProperty.Register<ArticleSearchBox, int>(nameof(ArticleId));
        public int ArticleId
        {
            get => GetValue(ArticleIdProperty);
            set => SetValue(ArticleIdProperty, value);
        }

        static ArticleSearchBox()
        {
            // Registered once for the type, so any ArticleId change reloads the text, whether code
            // or the search dialog sets it.
            ArticleIdProperty.Changed.AddClassHandler<ArticleSearchBox>((Box, Args) => Box.LoadArticle());
        }

        public ArticleSearchBox()
        {
            // A click on the box opens the search; the text box marks the pointer events it
            // handles itself, so the handler also takes handled ones.
            AddHandler(PointerReleasedEvent, HandlePointerReleased, Avalonia.Interactivity.RoutingStrategies.Bubble, true);
        }

        public void HandlePointerReleased(object Sender, PointerReleasedEventArgs E)
        {
            OpenSearchPopup();
        }

        public void HandleFocus(object Sender, GotFocusEventArgs E)
        {
        }

        private void LoadArticle()
        {
            // Ids of zero or below clear the text instead of fetching an article.
            if (ArticleId > 0)
            {
                ArticlesDAO Article = CheckoutCore.Articles.FetchArticle(ArticleId);
                Text = Article.article_description;
            }
            else
            {
                Text = null;
            }
        }

        private GUI.SearchArticlesWindow? SearchWindow;
        private async void OpenSearchPopup()
        {
            // A dialog is already open for this box, so further clicks are ignored until it
            // closes.
            if (SearchWindow is not null) { return;}
            // Walks up the parents to find the hosting window; if none is a WindowHelper, no
            // dialog opens.
            StyledElement? Current = Parent;
            while (Current is not null)
            {
                if (Current is WindowHelper Window)
                {
                    SearchWindow = WindowHelper.CreateWindow<GUI.SearchArticlesWindow>().WithNoneButton();
                    int? ChosenArticleId = await SearchWindow.ShowDialog<int?>(Window);
                    // Cleared once the dialog closes, so the next click can open a new one.
                    SearchWindow = null;
                    // A null result leaves ArticleId and the text unchanged.
                    if (ChosenArticleId.HasValue)
                    {
                        ArticleId = ChosenArticleId.Value;
                    }
                    return;
                }
                else
                {
                    Current = Current.Parent;
                }
            }
        }

        /// <summary>
        /// Styled with the TextBox style so the box looks like a plain text box.
        /// </summary>
        protected override Type StyleKeyOverride => typeof(TextBox);
    }
}

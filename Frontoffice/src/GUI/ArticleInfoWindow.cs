/*
 * Fills a loaded window with an article's description, contents, price, department and shelf
 * location, and closes it from a routed event. WithArticle looks up elements that exist only after
 * the constructor's markup load.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using AvaloniaTools;
using CheckoutCore;
using CheckoutCore.DAO;

namespace Frontoffice.GUI
{
    /// <summary>
    /// Shows an article's details without booking it (the READARTICLE input marker).
    /// </summary>
    public class ArticleInfoWindow : WindowHelper
    {
        public ArticleInfoWindow()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public ArticleInfoWindow WithArticle(ArticlesDAO Article)
        {
            FindElement<TextBlock>("Description").Text = Article.article_description;
            // Missing parts join as empty text and Trim drops the edge spaces, so package "",
            // contents "500" and unit "ml" show "500 ml".
            FindElement<TextBlock>("Contents").Text = (Article.article_package + " " + Article.article_contents + " " + Article.article_contentsUnit).Trim();
            FindElement<TextBlock>("Price").Text = Currencies.Format(Article.article_pricelevel1);
            // Articles.FetchArticle fills no department name into the article, so it is looked up.
            FindElement<TextBlock>("Department").Text = Departments.FetchDepartment(Article.article_departmentId).department_description;
            FindElement<TextBlock>("Location").Text = (Article.article_locationShort + " " + Article.article_shelf + " " + Article.article_row + " " + Article.article_position).Trim();
            // Returning the window lets a caller chain WithArticle.
            return this;
        }

        public void Close(object Sender, RoutedEventArgs Args)
        {
            Close();
        }
    }
}

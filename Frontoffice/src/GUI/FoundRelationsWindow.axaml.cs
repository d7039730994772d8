/*
 * Lists the relations a search found, with the first one preselected. It closes with the chosen
 * relation's id, or with 0 when the cashier goes on to create a new relation.
 */
using AvaloniaTools;
using CheckoutCore.DAO;
using Avalonia.Interactivity;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

using System.Collections.Generic;

namespace Frontoffice.GUI
{
    public class FoundRelationsWindow : WindowHelper
    {
        private DataGrid Results;

        public FoundRelationsWindow()
        {
            AvaloniaXamlLoader.Load(this);

            Results = FindElement<DataGrid>("Results");
        }

        public FoundRelationsWindow WithFoundRelations(List<RelationsDAO> Relations)
        {
            Results.ItemsSource = Relations;
            Results.SelectedIndex = 0;

            return this;
        }

        public void SelectRelation(object Sender, RoutedEventArgs EventArgs)
        {
            // Relies on a selected row, which WithFoundRelations provides by preselecting the
            // first one.
            Close(((RelationsDAO)Results.SelectedItem).relation_relationId);
        }

        public void ContinueNewRelation(object Sender, RoutedEventArgs EventArgs)
        {
            Close(0);
        }
    }
}

/*
 * Builds a relation (customer) edit form at runtime from the configured blocks, rows and columns,
 * and binds each input two-way to the Relation object by field name. Recognition fields start a
 * lookup of existing relations when they are filled in. If one is picked, its data is copied into
 * the form. A VAT field with the VIES check enabled validates the number locally, then asks the
 * platform API and shows the answer in a hidden-by-default alert panel. Save checks the required
 * fields, may sync the relation to the platform, and closes the window with the relation as its
 * result.
 */
namespace Frontoffice.GUI;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;
using AvaloniaTools;
using CheckoutCore;
using CheckoutCore.DAO;
using Material.Icons;
using Material.Icons.Avalonia;
using Moment;
using Newtonsoft.Json.Linq;
using Platform;
using Platform.GUI.Messages;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;

public partial class RelationWindow : WindowHelper
{
	/// <summary>
	/// Target of every form binding, reached through the path "Relation.&lt;field&gt;" on this
	/// window.
	/// </summary>
	public RelationsDAO Relation { get; set; } = new RelationsDAO();
	CheckBox RelationMode;

	/// <summary>
	/// Filled while the form is generated, from columns marked required, and checked field by field
	/// in Save.
	/// </summary>
	List<string> RequiredProperties = new List<string> ();

	/// <summary>
	/// Non-null while a VIES request is in flight; Save reads this to warn about a pending check.
	/// </summary>
	CancellationTokenSource? VIESVerificationCancellation = null;
	bool SkipDatabaseSync = false;

    public RelationWindow()
	{
		InitializeComponent();

		RelationMode = FindElement<CheckBox>("RelationMode");

		// Each entry of the configuration is one column of blocks; entry 0 goes into the
		// StackPanel named "Column1", entry 1 into "Column2", and so on.
		for(var BlockIndex = 0; BlockIndex < MainWindow.Configuration.config_interfaceRelationForm.Count; BlockIndex++) {
			foreach(var Block in MainWindow.Configuration.config_interfaceRelationForm[BlockIndex]) {
				var StackPanel = FindElement<StackPanel>("Column" + (BlockIndex + 1).ToString());
				StackPanel.Children.Add(GenerateRelationFormBlock(Block));
			}
		}
    }

	/// <summary>
	/// Sets the relation to edit; business-only fields are shown only when it already has a
	/// positive id.
	/// </summary>
	public RelationWindow WithRelation(RelationsDAO RelationDetails)
	{
		Relation = RelationDetails;
		RelationMode.IsChecked = (Relation.relation_relationId > 0);
		RelationModeToggle(null, null);
		return this;
	}

	/// <summary>
	/// Makes Save skip the background database synchronisation after a successful sync.
	/// </summary>
	public RelationWindow WithoutSync()
	{
		SkipDatabaseSync = true;
		return this;
	}

	/// <summary>
	/// Builds one card per block: a heading, then one Grid per row whose columns are sized in star
	/// units out of 12. Also records which fields are required.
	/// </summary>
	public Border GenerateRelationFormBlock (POSConfigurationsRelationFormBlockDAO Block) {

		var Border = new Border();
		Border.Classes.Add("Card");
		Border.Classes.Add("FieldGroup");

		var StackPanel = new StackPanel();
		Border.Child = StackPanel;

		StackPanel.Children.Add(new TextBlock { Classes = { "Heading" }, Text = Block.block_title });

		foreach(var Row in Block.block_rows) {
			var Grid = new Grid ();
			Grid.Classes.Add("RelationForm");
			StackPanel.Children.Add(Grid);

			var ResultingColumnSize = 0;

			for(var ColumnIndex = 0; ColumnIndex < Row.row_columns.Count; ColumnIndex++) {
				var Column = Row.row_columns[ColumnIndex];
				// The configured size becomes a star width, so a column of size 4 gets "4*".
				Grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Parse(Column.column_size.ToString() + "*")));

				var ColumnWrap = new StackPanel ();
				Grid.SetRow(ColumnWrap, 0);
				Grid.SetColumn(ColumnWrap, ColumnIndex);
				ColumnWrap.Classes.Add("RelationForm");
				Grid.Children.Add(ColumnWrap);

				// Label text comes from the resource "Relation_Field_<field>", with an empty
				// string if the resource is missing, followed by a colon.
				Control Label = new TextBlock { Classes = { "Caption", "FormLabel" },
					Text = (this.FindResource("Relation_Field_" + Column.column_field) ?? "").ToString() + ":" };

				// Recognition fields get a distinct label colour and bold weight so they stand out
				// as lookup keys.
				if(isRecognitionField(Column.column_field)) {
					((TextBlock)Label).Foreground = Brush.Parse("#678e98");
					((TextBlock)Label).FontWeight = FontWeight.Bold;
				}

				ColumnWrap.Children.Add(Label);
				ColumnWrap.Children.Add(GenerateInputElement(Column.column_field, Column.column_vatViesCheck == "Y"));
				if(Column.column_field == "relation_vat" && Column.column_vatViesCheck == "Y") {
					// The VIES status panels sit directly under the VAT input inside the same
					// column wrapper.
					ColumnWrap.Children.Add(GenerateViesLayers());
				}
				
				if(Column.column_required == "Y") {
					RequiredProperties.Add(Column.column_field);
				}

				ResultingColumnSize += Column.column_size;
			}

			// Pads short rows so column widths stay proportional to 12: sizes 4 and 6 give 10, so
			// a 2* filler column is added. Rows at 12 or more get no filler.
			if(ResultingColumnSize < 12) {
				Grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Parse((12 - ResultingColumnSize).ToString() + "*")));
			}

		}

		return Border;
	}

	/// <summary>
	/// Returns a ComboBox for fixed-choice fields and a RelationTextBox for all others. Tag carries
	/// the field name, which later lookups, reloads and visibility toggling rely on.
	/// </summary>
	TemplatedControl GenerateInputElement(string Field, bool VATViesCheck)
	{
		var Binding = new Avalonia.Data.Binding{Path="Relation."+Field};
		Binding.Mode = BindingMode.TwoWay;
		// The binding finds this window type as an ancestor, so the path resolves against this
		// window's Relation property.
		Binding.RelativeSource = new RelativeSource { AncestorType = this.GetType() };

		switch(Field) {
			case "person_title":
			case "relation_paymentOnAccount":
			case "relation_pricelevel":
			case "relation_groupId":
			case "relation_conditionGroupId":
			case "relation_businessTypeId":
			case "address_countryId": {

				var Element = new ComboBox { ItemTemplate = new ComboxDataTemplate (), ItemsSource = GetComboBoxItems(Field),
					Tag = Field };
				Binding.Converter = new ComboBoxValue();
				// The converter receives the ComboBox itself as its parameter, so it can relate
				// the bound value to that box's items.
				Binding.ConverterParameter = Element;

				Element.Bind(SelectingItemsControl.SelectedItemProperty, Binding);

				if( isRecognitionField(Field) ) {
					Element.Classes.Add("RecognitionField");
					// SelectionChanged uses the EventArgs overload of DetectLookupRelation, so a
					// new selection starts a lookup right away.
					Element.SelectionChanged += DetectLookupRelation;
				}

				return Element;
			}
		}

		// Mail and phone fields use the Email transform; zip code, CoC and VAT are uppercased;
		// every other text field uses CleanText.
		OnScreenKeyBoardTextBoxTextTransform Transform = OnScreenKeyBoardTextBoxTextTransform.CleanText;
		switch(Field) {
			case "person_mailaddress":
			case "person_phonenumber":
			case "person_mobilenumber":
				Transform = OnScreenKeyBoardTextBoxTextTransform.Email;
				break;
			case "address_zipcode":
			case "relation_coc":
			case "relation_vat":
				Transform = OnScreenKeyBoardTextBoxTextTransform.Uppercase;
				break;
		}
		var Input = new RelationTextBox { Tag = Field, TextTransform = Transform };

		Input.Bind(TextBox.TextProperty, Binding);
		if(Field.Equals("relation_vat") & VATViesCheck) {
			Input.Classes.Add("VIESCheckEnabled");
			// Each key release re-runs the whole VIES check on the current VAT value.
			Input.AddHandler(KeyUpEvent, DetectHandleVIESCheck);
		}

		if( isRecognitionField(Field) ) {
			Input.Classes.Add("RecognitionField");
			// KeyUp resolves to the KeyEventArgs overload and LostFocus to the EventArgs overload
			// of DetectLookupRelation.
			Input.AddHandler(KeyUpEvent, DetectLookupRelation);
			Input.AddHandler(InputElement.LostFocusEvent, DetectLookupRelation);
		}

		return Input;
	}

	public void DetectHandleVIESCheck(object Sender, EventArgs Args) {
		LookupVatNumber();
	}

	/// <summary>
	/// Runs a lookup for the sender's field unless that text box already did one. Enter followed by
	/// losing focus therefore looks up only once.
	/// </summary>
	public void DetectLookupRelation(Object Sender, EventArgs Args)
	{
		var TextBox = Sender as RelationTextBox;
		if(TextBox != null && TextBox.ExecutedLookup) return;

		var FieldName = ((Control) Sender).Tag!.ToString()!;

		PrepareLookupRelation(FieldName);

		if(TextBox != null) {
			TextBox.ExecutedLookup = true;
		}
	}

	/// <summary>
	/// Enter starts a lookup once. Any other key clears the flag, so the edited value is looked up
	/// again on the next Enter or loss of focus.
	/// </summary>
	public void DetectLookupRelation(Object Sender, KeyEventArgs Args) {

		var TextBox = Sender as RelationTextBox;

		if(Args.Key == Key.Enter && !TextBox.ExecutedLookup) {
			DetectLookupRelation(Sender, (EventArgs) Args);
			TextBox.ExecutedLookup = true;
		} else TextBox.ExecutedLookup = false;
	}

	/// <summary>
	/// Dots are removed and the value is trimmed before matching. The pattern is anchored and
	/// case-insensitive, and ignores whitespace and # comments, so a value passes only if it
	/// matches one alternative completely.
	/// </summary>
	private bool CheckVatNumberRegex() {
		var Pattern = @"(?xi)^(
                    (AT)?U[0-9]{8} |                              # Austria
                    (BE)?0[0-9]{9} |                              # Belgium
                    (BG)?[0-9]{9,10} |                            # Bulgaria
                    (HR)?[0-9]{11} |                              # Croatia
                    (CY)?[0-9]{8}L |                              # Cyprus
                    (CZ)?[0-9]{8,10} |                            # Czech Republic
                    (DE)?[0-9]{9} |                               # Germany
                    (DK)?[0-9]{8} |                               # Denmark
                    (EE)?[0-9]{9} |                               # Estonia
                    (EL|GR)?[0-9]{9} |                            # Greece
                    ES[A-Z][0-9]{7}(?:[0-9]|[A-Z]) |              # Spain
                    (FI)?[0-9]{8} |                               # Finland
                    (FR)?[0-9A-Z]{2}[0-9]{9} |                    # France
                    (GB)?([0-9]{9}([0-9]{3})?|[A-Z]{2}[0-9]{3}) | # United Kingdom
                    (HU)?[0-9]{8} |                               # Hungary
                    (IE)?[0-9]S[0-9]{5}L |                        # Ireland
                    (IT)?[0-9]{11} |                              # Italy
                    (LT)?([0-9]{9}|[0-9]{12}) |                   # Lithuania
                    (LU)?[0-9]{8} |                               # Luxembourg
                    (LV)?[0-9]{11} |                              # Latvia
                    (MT)?[0-9]{8} |                               # Malta
                    (NL)?[0-9]{9}B[0-9]{2} |                      # Netherlands
                    (PL)?[0-9]{10} |                              # Poland
                    (PT)?[0-9]{9} |                               # Portugal
                    (RO)?[0-9]{2,10} |                            # Romania
                    (SE)?[0-9]{12} |                              # Sweden
                    (SI)?[0-9]{8} |                               # Slovenia
                    (SK)?[0-9]{10}                                # Slovakia
                    )$";

		var VAT = Relation.relation_vat.Replace(".", "").Trim();
		return new Regex(Pattern).Matches(VAT).Count == 1;
	}

	private async void LookupVatNumber()
	{
		try {
		
			// The VIES fields are reset first, so every early return or failure leaves the
			// relation unverified and VAT liable.
			Relation.relation_vatViesVerified = "NOT";
			Relation.relation_vatViesCompanyname = "";
			Relation.relation_vatViesAddress = "";
			Relation.relation_vatViesTimestamp = "";
			Relation.relation_vatViesIntracommunity = "N";
			Relation.relation_vatLiable = "Y";

			// An empty VAT hides all three status panels.
			if(Relation.relation_vat.Length == 0) {
				UpdateViesLayer("NONE");
				return;
			}

			if(!CheckVatNumberRegex()) {
				UpdateViesLayer("FAILURE");
				return;
			}

			UpdateViesLayer("LOADING");

			VIESVerificationCancellation = new CancellationTokenSource();
			// The token cancels the request after 10 seconds, which surfaces as an exception in
			// the catch below.
			VIESVerificationCancellation.CancelAfter(10000); // 10 Seconds

			var VIESData = (JObject) await PlatformAPI.Request("fetchVIESInformation", new APIParameters { Relation.relation_vat }, 10, VIESVerificationCancellation.Token);
			// Cleared only once a response has arrived, so Save sees a check as pending while it
			// still runs.
			VIESVerificationCancellation = null;

			if((bool) VIESData["valid"]) {
				UpdateViesLayer("SUCCESS", VIESData["companyname"].ToString(), VIESData["address"].ToString(), VIESData["timestamp"].ToString());
				Relation.relation_vatViesVerified = "VALID";
				Relation.relation_vatViesCompanyname = VIESData["companyname"].ToString();
				Relation.relation_vatViesAddress = VIESData["address"].ToString();
				Relation.relation_vatViesTimestamp = VIESData["timestamp"].ToString();
				Relation.relation_vatViesIntracommunity = ((bool) VIESData["intraCommunity"]) ? "Y" : "N";
				// An intra-community VAT number makes the relation not VAT liable; otherwise it
				// stays liable.
				Relation.relation_vatLiable = Relation.relation_vatViesIntracommunity == "Y" ? "N" : "Y";
			} else {
				Relation.relation_vatViesVerified = "INVALID";
				UpdateViesLayer("FAILURE");
			}
		
		} catch(Exception Exception) {
			// On any error, including the timeout, the panels are hidden and the user is asked
			// whether to retry. Yes starts the whole check again.
			UpdateViesLayer("NONE");
			if(await CreateWindow<Confirm>().WithMessage(this.FindResource("Relation_VIES_Failure").ToString()).ShowDialog<bool>(this)) {
				LookupVatNumber(); // REDO
			}
		}
	}

	/// <summary>
	/// For each configured recognition set that contains the changed field, every value in that set
	/// is read. The lookup runs only when all of them are non-empty. An empty value in any field of
	/// a matching set ends the whole method, so later sets are not tried either.
	/// </summary>
	void PrepareLookupRelation(string Field)
	{
		foreach(var Fields in MainWindow.Configuration.config_interfaceRelationRecognitionFields) {
			if(Fields.Contains(Field)) {
				var Params = new object[Fields.Count];
				for(var Index = 0; Index < Fields.Count; Index++) {
					var Value = NP.Utilities.ReflectionUtils.GetPropValue(Relation, Fields[Index], false)
						?? "";
					
					if(Value.ToString().Length == 0) return;
					Params[Index] = NP.Utilities.ReflectionUtils.GetPropValue(Relation, Fields[Index], false);
				}

				LookupRelation(Fields, Params);
			}
		}
	}

	/// <summary>
	/// Searches stored relations matching all given fields. If the relation being edited is among
	/// the results, nothing is shown. Otherwise the user picks from the matches, and a positive
	/// returned id loads that relation.
	/// </summary>
	async void LookupRelation(List<string> Fields, object[] Parameters)
	{
		try {
			var Results = Relations.LookupRelations(Fields.ToArray(), Parameters).FetchAll<RelationsDAO>();

			if(Results.Count > 0) {
				if(Relation.relation_relationId > 0) {
					foreach(var Result in Results) {
						if(Relation.relation_relationId == Result.relation_relationId) return;
					}
				}

				var WindowResult = await CreateWindow<FoundRelationsWindow>()
						.WithFoundRelations(Results)
						.ShowDialog<int>(this);

				if(WindowResult > 0) LoadRelation(WindowResult);
			}
		} catch(Exception Exception) {
			await CreateWindow<Alert>().WithException(Exception).ShowDialog(this);
		}
	}

	/// <summary>
	/// Picks the item list for a ComboBox field. Unknown fields, or a failure while loading, yield
	/// an empty list; the alert for a failure is shown without waiting for it.
	/// </summary>
	IEnumerable GetComboBoxItems(string Field)
	{
		try {
			switch (Field) {
				case "person_title": return GetPersonTitle();
				case "relation_paymentOnAccount": return GetRelationPaymentOnAccount();
				case "relation_pricelevel": return GetRelationPriceLevels();
				case "relation_groupId": return GetRelationGroups();
				case "relation_conditionGroupId": return GetRelationConditionGroups();
				case "relation_businessTypeId": return GetRelationBusinessTypes();
				case "address_countryId": return GetAddressCountries();
			}
		} catch (Exception Exception) {
			CreateWindow<Alert>().WithException(Exception).ShowDialog(this);
		}

		return new List<ComboBoxItemPair>();
	}

	List<ComboBoxItemPair> GetPersonTitle() { return new List<ComboBoxItemPair> {
		new ComboBoxItemPair { Value = "N", Label = "-" },
		new ComboBoxItemPair { Value = "M", Label = this.FindResource("Relation_Field_person_title_M").ToString() },
		new ComboBoxItemPair { Value = "F", Label = this.FindResource("Relation_Field_person_title_F").ToString() }
	}; }

	List<ComboBoxItemPair> GetRelationPaymentOnAccount() { return new List<ComboBoxItemPair> {
		new ComboBoxItemPair { Value = "N", Label = this.FindResource("No").ToString() },
		new ComboBoxItemPair { Value = "Y", Label = this.FindResource("Yes").ToString() }
	}; }

	List<ComboBoxItemPair> GetRelationPriceLevels() {
		var PriceLevels = PlatformAPI.GetLocationInformation()["pricelevels"];
		var Result = new List<ComboBoxItemPair>();
		// Each property name of the location's "pricelevels" object becomes one item, labelled
		// with the "Pricelevel" resource followed by the key.
		foreach(var Key in ((JObject) PriceLevels!).Properties().Select(P => P.Name).ToList()) {
			Result.Add(new ComboBoxItemPair { Value = Key, Label = this.FindResource("Pricelevel")?.ToString() + " " + Key });
		}
		return Result;
	}

	List<ComboBoxItemPair> GetRelationGroups() { return ComboBoxHelper.GenerateListFromResultset(RelationGroups.FetchRelationGroups(),
		"group_groupId", "group_description", this.FindResource("Select").ToString()); }

	List<ComboBoxItemPair> GetRelationConditionGroups() { return ComboBoxHelper.GenerateListFromResultset(RelationConditionGroups.FetchConditionGroups(),
		"group_groupId", "group_description", this.FindResource("Select").ToString()); }

	List<ComboBoxItemPair> GetRelationBusinessTypes() { return ComboBoxHelper.GenerateListFromResultset(BusinessTypes.FetchBusinessTypes(),
		"type_typeId", "type_description", this.FindResource("Select").ToString()); }
	
	List<ComboBoxItemPair> GetAddressCountries() { return ComboBoxHelper.GenerateListFromResultset(Countries.FetchCountries(),
		"country_countryId", "country_description", this.FindResource("Select").ToString()); }

	/// <summary>
	/// True when the field appears in any configured recognition set.
	/// </summary>
	bool isRecognitionField(string Field) {
		foreach(var Fields in MainWindow.Configuration.config_interfaceRelationRecognitionFields) {
			foreach(var MatchField in Fields) {
				if(MatchField.Equals(Field)) return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Writes current Relation values into the form's text boxes and ComboBoxes, found by the field
	/// name in each control's Tag. A control whose value cannot be read or applied, such as a null
	/// value, is silently left as it is.
	/// </summary>
	void UpdateElementsFromSource ()
	{
		var Container = FindElement<ScrollViewer>("RelationForm");
		var Descendants = Container.GetVisualDescendants();

		// Update TextBoxes
		foreach(var Element in Descendants.OfType<OnScreenKeyBoardTextBox>()) {
			try {
				Element.Text = NP.Utilities.ReflectionUtils.GetPropValue(Relation, Element.Tag!.ToString()!, false)!.ToString();
			} catch (Exception) { }
		}

		// Update ComboBoxes
		foreach(var Element in Descendants.OfType<ComboBox>()) {
			try {
				ComboBoxHelper.SelectByItem(Element, NP.Utilities.ReflectionUtils.GetPropValue(Relation, Element.Tag!.ToString()!, false)!.ToString());
			} catch (Exception) { }
		}
	}

	/// <summary>
	/// Builds the three VIES panels in a fixed order — success, invalid, loading — which
	/// UpdateViesLayer addresses by index.
	/// </summary>
	StackPanel GenerateViesLayers() {

		var Wrapper = new StackPanel { Tag = "VIESLayer" };

		var Element = GenerateViesElement("Success", MaterialIconKind.CheckCircleOutline, this.FindResource("Relation_VIES_Valid").ToString());
		((Grid) Element.Child).RowDefinitions = RowDefinitions.Parse("Auto,Auto,Auto");

		// These texts are placeholders, overwritten by UpdateViesLayer on success.
		var Companyname = new TextBlock { TextWrapping = TextWrapping.Wrap, Text = "[companyname]\n[address]" };
		var LastChecked = new TextBlock { TextWrapping = TextWrapping.Wrap, Text = "[lastchecked]", Classes = { "LastChecked" } };

		Grid.SetRow(Companyname, 1); Grid.SetColumn(Companyname, 1);
		Grid.SetRow(LastChecked, 2); Grid.SetColumn(LastChecked, 1);
		((Grid) Element.Child).Children.Add(Companyname);
		((Grid) Element.Child).Children.Add(LastChecked);
		
		Wrapper.Children.Add(Element);

		Wrapper.Children.Add(GenerateViesElement("Danger", MaterialIconKind.CloseCircleOutline, this.FindResource("Relation_VIES_Invalid").ToString()));
		Wrapper.Children.Add(GenerateViesElement("Warning", MaterialIconKind.TimerSand, this.FindResource("Relation_VIES_Loading").ToString()));

		return Wrapper;
    }

    /// <summary>
    /// Creates a hidden alert card with an icon in the first column and bold text in the second.
    /// The style class becomes "Alert" plus the given suffix.
    /// </summary>
    Border GenerateViesElement(string Class, MaterialIconKind Icon, string Text) {

		var Border = new Border { Classes = { "Alert", "Alert" + Class }, Margin = Thickness.Parse("0,15,0,0") };
		Border.IsVisible = false;

		var Grid = new Grid { ColumnDefinitions = ColumnDefinitions.Parse("Auto,*"), RowDefinitions = RowDefinitions.Parse("Auto,*") };
		var MaterialIcon = new MaterialIcon { Kind = Icon, VerticalAlignment = VerticalAlignment.Center };
		Grid.SetRow(MaterialIcon, 0); Grid.SetColumn(MaterialIcon, 0);
		
		var TextBlock = new TextBlock { Text = Text, FontWeight = FontWeight.Bold, VerticalAlignment = VerticalAlignment.Center };
		Grid.SetRow(TextBlock, 0); Grid.SetColumn(TextBlock, 1);

		Grid.Children.Add(MaterialIcon);
		Grid.Children.Add(TextBlock);
		Border.Child = Grid;

		return Border;
	}

	/// <summary>
	/// Shows the panel matching State; "NONE" or any other unknown state hides all three.
	/// </summary>
	void UpdateViesLayer(string State) {
		UpdateViesLayer(State, "", "", "");
	}

	void UpdateViesLayer(string State, string Companyname, string Address, string LastCheck) {

		var Container = FindElement<ScrollViewer>("RelationForm");
		var Descendants = Container.GetVisualDescendants();
		
		// StackPanels without a Tag throw in the comparison and are skipped by the empty catch.
		foreach(var Element in Descendants.OfType<StackPanel>()) {
			try {
				if(Element.Tag.ToString().Equals("VIESLayer")) {
					Element.Children[0].IsVisible = (State == "SUCCESS");
					Element.Children[1].IsVisible = (State == "FAILURE");
					Element.Children[2].IsVisible = (State == "LOADING");

					if(State == "SUCCESS") {
						// Relies on the heading, the company/address text and the last-checked
						// text being the first three TextBlocks in the success panel, in that
						// order.
						var Texts = Element.Children[0].GetVisualDescendants().OfType<TextBlock>().ToList<TextBlock>();

						Texts[1].Text = Companyname + "\n" + Address;
						// The timestamp is parsed with the "YYYY-MM-DD" format and shown as a long
						// date with a localized prefix.
						Texts[2].Text = this.FindResource("Relation_VIES_LastChecked")?.ToString() + ": "
							+ new Moment(LastCheck, "YYYY-MM-DD").ToString("LL");
					}
				}
			} catch (Exception) { }
		}
	}

	/// <summary>
	/// Loads a stored relation into the form and switches the form to relation mode. Values are
	/// copied property by property into the existing Relation object; controls are refreshed
	/// explicitly, and the VAT number is re-checked.
	/// </summary>
	public void LoadRelation(int RelationId)
	{
		try {

			// This local shadows the Relation property; this.Relation below is the form's object.
			var Relation = Relations.FetchRelation(RelationId);

			RelationMode.IsChecked = true;
			RelationModeToggle(null, null);

			foreach(var RelationProperty in this.Relation.GetType().GetProperties()) {
				NP.Utilities.ReflectionUtils.SetPropValue(this.Relation, RelationProperty.Name,
					NP.Utilities.ReflectionUtils.GetPropValue(Relation, RelationProperty.Name)!);
			}

			UpdateElementsFromSource();
			LookupVatNumber();

		} catch (Exception Exception) {
			CreateWindow<Alert>().WithException(Exception).ShowDialog(this);
		}
	}

	/// <summary>
	/// Closes with no result.
	/// </summary>
	public void Cancel(object Sender, Avalonia.Interactivity.RoutedEventArgs EventArgs) {
		Close(null);
	}

	/// <summary>
	/// Closes with a relation whose id is -1, distinct from 0 for an unsaved one and positive for a
	/// stored one.
	/// </summary>
	public void Anonymous(object Sender, Avalonia.Interactivity.RoutedEventArgs EventArgs) {
		Close (new RelationsDAO { relation_relationId = -1 });
	}

	public async void Save(object Sender, Avalonia.Interactivity.RoutedEventArgs EventArgs) {
		try {

			// A required field counts as missing when it is null, an empty string, or an int of 0.
			// The first missing field stops the save with a message naming it.
			foreach(var Field in RequiredProperties) {
				var Value = NP.Utilities.ReflectionUtils.GetPropValue(Relation, Field, false) ?? "";
				if(Value.GetType().Equals(typeof(string)) && Value.ToString().Length == 0
					||
					Value.GetType().Equals(typeof(int)) && int.Parse(Value.ToString()) == 0) {

					var RequiredMessage = this.FindResource("Relation_RequiredException").ToString()
						.Replace("%1", this.FindResource("Relation_Field_" + Field).ToString());
					
					CreateWindow<Alert>().WithMessage(RequiredMessage).ShowDialog(this);
					return;
				}
			}

			var Location = CheckoutCore.Location.FetchLocation();
			// A VIES check still running only matters when the location is intra-community and
			// both VAT numbers start with different two-character prefixes. Choosing to wait keeps
			// the window open.
			if(VIESVerificationCancellation != null && Location.location_intraCommunity == "Y"
				&& Location.location_vat.Length > 2 && Relation.relation_vat.Length > 2
				&& Location.location_vat.Substring(0, 2) != Relation.relation_vat.Substring(0, 2)) {
				
				if(await CreateWindow<Confirm>()
						.WithMessage(this.FindResource("Relation_VIES_Pending").ToString())
						.WithButtonTexts(this.FindResource("Relation_VIES_PendingWait").ToString(),
							this.FindResource("Relation_VIES_PendingContinue").ToString())
						.ShowDialog<bool>(this)) return;
			}

			// Syncs when an existing relation differs from its stored copy by Equals, or when a
			// new relation is entered in relation mode.
			var LinkToCustomer = (Relation.relation_relationId > 0
					&& !Relation.Equals(Relations.FetchRelation(Relation.relation_relationId)))
				|| (Relation.relation_relationId == 0 && RelationMode.IsChecked == true);

			// A new relation outside relation mode asks the user whether to create it.
			if(Relation.relation_relationId == 0 && RelationMode.IsChecked == false) {
				LinkToCustomer = await CreateWindow<Confirm>()
					.WithTitle(this.FindResource("Relation_Create_Title").ToString())
					.WithMessage(this.FindResource("Relation_Create_Message").ToString())
					.WithButtonTexts(this.FindResource("Relation_Create_Yes").ToString(), this.FindResource("Relation_Create_No").ToString())
					.ShowDialog<bool>(this);
			}

			if(LinkToCustomer) {
				try {

					// The platform's answer becomes the relation id, so a new relation receives
					// its assigned id.
					Relation.relation_relationId = await PlatformAPI.Request("syncRelation",
						new APIParameters { JObject.FromObject(Relation) });
					
					if(!SkipDatabaseSync) {
						// The synchronisation runs on a separate thread so closing the window does
						// not wait for it.
						new Thread(() => { DatabaseSynchronisation.SyncDatabase(false); }).Start();
					}

				} catch (Exception Exception) {
					// A failed sync is reported, but the window still closes with the relation
					// below.
					await CreateWindow<Alert>()
						.WithMessage(this.FindResource("Relation_Sync_Exception").ToString())
						.WithException(Exception)
						.ShowDialog(this);
				}
			}

			Close(this.Relation);


		} catch (Exception Exception) {
			await CreateWindow<Alert>().WithException(Exception).ShowDialog(this);
		}
	}

	/// <summary>
	/// Shows the column wrapper (label and input) of each business-only field only in relation
	/// mode. Then hides every field-group card that has no tagged control in a visible wrapper.
	/// Safe to call with nulls from code.
	/// </summary>
	public void RelationModeToggle (object? Sender, Avalonia.Interactivity.RoutedEventArgs? Args) {
		string[] RelationElements = { "relation_holdingname", "relation_businessTypeId", "relation_groupId",
			"relation_paymentOnAccount", "relation_bankname", "relation_iban", "relation_bic", "relation_website",
			"person_mobilenumber" };

		var Container = FindElement<ScrollViewer>("RelationForm");

		var Descendants = Container.GetVisualDescendants();
		var LookupFields = Descendants.OfType<TemplatedControl>()
			.Where(Control => Control.Tag != null && RelationElements.Contains(Control.Tag))
			.ToList<TemplatedControl>();
		
		foreach(var Element in LookupFields) {
			try {
				((Control)Element.Parent!).IsVisible = RelationMode.IsChecked ?? false;
			} catch (Exception) {  }
		}

		var GroupElements = Descendants.OfType<Border>().Where(Border => Border.Classes.Contains("FieldGroup"))
			.ToList<Border>();
		foreach(var Element in GroupElements) {
			try {
				Element.IsVisible = Element.GetVisualDescendants().OfType<TemplatedControl>()
						.Where(Control => Control.Tag != null && ((Control)Control.Parent!).IsVisible).Count() > 0;
			} catch (Exception) {  }
		}
	}

	/// <summary>
	/// Sizes and positions this window over the main window. Reapplies the relation-mode visibility
	/// now that the window has opened.
	/// </summary>
	public void HandleWindowOpened (object? Sender, EventArgs Args) {

		HandleOnScreenKeyboardInitialization(Sender, Args);

		var MainWindow = GetBottomMostWindow<MainWindow>() as MainWindow;

		Width = MainWindow.Width;
		Height = MainWindow.Height;
		Position = MainWindow.Position;

		RelationModeToggle(null, null);
	}
}

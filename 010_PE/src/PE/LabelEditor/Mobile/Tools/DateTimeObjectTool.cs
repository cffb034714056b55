/*
 * Builds a label object that shows a date. A date-time adapter and expression are made for the
 * given value and format, then wrapped in a data scheme placed on the current label, and that
 * scheme is applied to the design. The addition is recorded for undo. The bound rich-text entity
 * is then found by the scheme's id, given default properties, fitted to the dragged box, and
 * resized to its rendered text.
 */
using PE.LabelEditor.Mobile.Shapes;
using PE.LabelProperties;
using PE.Renderers;
using PE.Renderers.AutoFit;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelEditor.CommandHistory;
using CymeNia.UDF;
using CymeNia.UDF.Databinding;
using CymeNia.UDF.Databinding.DateTimeData;
using System.Drawing;
using System.Linq;
using IShape = PE.LabelEditor.Mobile.Shapes.IShape;
using SizeF = System.Drawing.SizeF;

namespace PE.LabelEditor.Mobile.Tools
{
	public class DateTimeObjectTool : ToolBase
	{
		public override IShape CreateShapeFromRect(Label label, RectangleF boundsInInches, string? defaultText = null)
		{
			// The drag-to-create path always passes the current time, format "d", one column per
			// sheet, and no refresh on open or print.
			return CreateDateTimeShape(label, boundsInInches, DateTime.Now, "d", 1, false, false, label.EditorSurfaceProperties.GetDefaultProperties());
		}

		public IShape CreateDateTimeShape(
			Label label,
			RectangleF boundsInInches,
			DateTime date,
			string dateTimeFormatString,
			int columnsPerSheet,
			bool refreshDateTimeOnOpen,
			bool refreshDateTimeOnPrint,
			DefaultProperties defaultProperties)
		{
			DateTimeDataAdapter dtda = (DateTimeDataAdapter)DataBindingFactory.GetAdapter(DataBindingConstants.DateTimeDataAdapterTypeId);
			dtda.DateTimeValue = date;
			DateTimeExpression expr = new DateTimeExpression();
			expr.Tokens.Add(new CommandToken(dateTimeFormatString, true, date, 0));
			dtda.Expression = expr;
			UdfDataScheme dataScheme = new UdfDataScheme(BoundDataTypeGuids.DateTimeData,null)
			{
				DataAdapter = dtda,
				DataPlacement = new DataPlacementInfo()
				{ 
					LabelStep = 1,
					NumberOfCopies = 1,
					StartLabelNumber = label.LabelNumber
				},
				RefreshDataBeforePrinted = refreshDateTimeOnPrint,
				RefreshDataWhenOpened = refreshDateTimeOnOpen
			};
			// RefreshData runs before GetTablesInformation reads the scheme's tables.
			// FirstOrDefault yields null when there are none, and then the binding block below is
			// skipped.
			dataScheme.RefreshData();
			dataScheme.TableToUse = dataScheme.DataAdapter.GetTablesInformation(dataScheme).FirstOrDefault();
			if (dataScheme.TableToUse != null && dataScheme.TableToUse.Columns.Any())
			{
				DataSourceColumnMetadata col = dataScheme.TableToUse.Columns.First();
				DataSourceColumnMetadata column = col;
				ColumnFormat colFormat = new ColumnFormat
				{
					EntityTypeId = new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"),
					EntityBounds = new RectangleF(),
					SideIndex = label.RegionNumber
				};
				column.AddColumnFormat(colFormat);
				dataScheme.AddUdfDataColumnInfo(col);
				// Which label numbers get the entity depends on columnsPerSheet and the placement
				// set above: start at this label, step 1, one copy.
				int[] affectedLabels = dataScheme.BuildListOfAffectedLabelNumbers(columnsPerSheet);
				dataScheme.ApplyDataSchemeToDesign(label.Region.OwnerDesign, affectedLabels);
			}
			label.EditorSurfaceProperties.PushUndoItem(new AddDbDataSourceHistoryItem(label.Region.OwnerDesign, dataScheme, null));
			LabelContent lblcontent = label.Region.LabelContents.Find(label.LabelNumber);

			// First throws when no entity in the label's content carries the new scheme's id.
			RichTextEntity te = (RichTextEntity)lblcontent.LabelEntities.GetNonContainerEntities<IDataBoundEntity>().First((e) => e.DataSchemeId == dataScheme.SchemeId);
			var defaultProps = defaultProperties.Clone();
			defaultProps.FontProperties!.FontSize = 9999; //large font size
			defaultProps.Apply(te);

			bool fitForContinuous = label.EditorSurfaceProperties.CanFitToContentForContinuous && !label.EditorSurfaceProperties.IsLineMode;
			RectangleF boundsInDots = boundsInInches.InchesToDots();
			// In continuous mode the fit box is 10000 dots wide with the drag's height, so only
			// the height limits the single line. Otherwise the dragged width and height both limit
			// it.
			SizeF fitBoundsDots = fitForContinuous ? new SizeF(10000, boundsInDots.Height) : new SizeF(boundsInDots.Width, boundsInDots.Height);
			AutoFitEngine.Instance.SingleLineAutoFitTextToBounds(te, te.Value, fitBoundsDots, false, false);
			// Position is set before CalculateBounds so the measured bounds sit at the drag
			// origin. Those dots become inches and replace the dragged size.
			te.Position = boundsInInches.Location;
			var renderer = RendererFactory.GetRenderer(te.ShapeTypeId);
			var bounds = renderer.CalculateBounds(te); //in dots
			boundsInInches = bounds.DotsToInches();

			te.SetBounds(boundsInInches);
			if (fitForContinuous)
				te.AutoFit = false;//continuous 1 liners don't use this or isWrapText
			else
			{
				te.AutoFit = true;
				te.IsWrapText = true;
			}
			return ShapeFactory.GetShape(te.ShapeTypeId, te, label.LabelNumber);
		}
	}
}

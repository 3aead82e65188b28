/*
 * Drives a dialog that sizes a pipe trench from text inputs and a renderer control, and writes the
 * resulting quantities to a cost item or to a named library configuration. The renderer holds the
 * working geometry in imperial units (feet, inches, cubic feet), and per-level bedding compaction,
 * conversion and resource UIDs live in four sets of fields. Text boxes convert between the
 * renderer and the display through NumberToString and StringToNumber, which apply metric factors
 * only when mIsMetric is set. Callers must call an Init overload after construction, since it
 * creates the lookup controllers and wires the input events. OK gathers everything into a
 * TrenchData and posts save and employ work requests.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using TalvoNix.ActiveDirectoryServices;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.GUI
{
    public class TrenchCalculatorDialog : TrenchCalculatorForm
    {
        /// <summary>
        /// Selects the conversion applied between stored imperial values and metric display; Unit
        /// is never converted.
        /// </summary>
        public enum Measure
        {
            /// <summary>
            /// Feet, shown as meters in metric mode.
            /// </summary>
            Length,
            /// <summary>
            /// Inches, shown as centimeters in metric mode.
            /// </summary>
            ShortLength,
            /// <summary>
            /// Cubic yards, shown as cubic meters.
            /// </summary>
            Volume,
            /// <summary>
            /// Short tons, shown as metric tons.
            /// </summary>
            Weight,
            /// <summary>
            /// Tons per cubic yard, shown as metric tons per cubic meter.
            /// </summary>
            WeightPerVolume,
            /// <summary>
            /// Plain numbers such as factors, slopes and percentages, passed through unchanged in
            /// both modes.
            /// </summary>
            Unit
        }

        /// <summary>
        /// Target cost item in cost-item mode; stays null when the dialog is opened on a library
        /// configuration, and HandleOK branches on that.
        /// </summary>
        private CostItem mCostItem;
        /// <summary>
        /// Configuration last loaded into the controls; may be null when the cost item has no saved
        /// trench, and UpdateControls then keeps the renderer's current values.
        /// </summary>
        private TrenchCalc mTrenchCalc;
        /// <summary>
        /// Set only by the library Init overload; when true, Cancel asks for this configuration to
        /// be deleted.
        /// </summary>
        private bool mIsNew;
        /// <summary>
        /// Current display mode, read by every conversion call, so it must be set before any text
        /// is formatted.
        /// </summary>
        private bool mIsMetric;

        /// <summary>
        /// Lookup controllers are created in BindLookUps and must exist before
        /// UpdateBeddingControls runs, because it assigns their SelectedValue.
        /// </summary>
        private BusinessObjectLookUpController mLookUpControllerPipeQuantity;
        private BusinessObjectLookUpController mLookUpControllerBeddingVolumeResource;
        private BusinessObjectLookUpController mLookUpControllerBeddingWeightResource;

        /// <summary>
        /// Resource UIDs per bedding level; the level whose radio button is checked is read and
        /// written through BeddingVolumeResourceUID and BeddingWeightResourceUID.
        /// </summary>
        private System.Guid mBedding1VolumeResourceUID;
        private System.Guid mBedding2VolumeResourceUID;
        private System.Guid mBedding3VolumeResourceUID;
        private System.Guid mBedding4VolumeResourceUID;
        private System.Guid mBedding1WeightResourceUID;
        private System.Guid mBedding2WeightResourceUID;
        private System.Guid mBedding3WeightResourceUID;
        private System.Guid mBedding4WeightResourceUID;

        /// <summary>
        /// Compaction per bedding level, as a percentage added on top of the lift volume in
        /// UpdateResults.
        /// </summary>
        private float mCompactionBedding1;
        private float mCompactionBedding2;
        private float mCompactionBedding3;
        private float mCompactionBedding4;

        /// <summary>
        /// Weight-per-volume factor per bedding level, kept in tons per cubic yard whatever the
        /// display mode.
        /// </summary>
        private float mConversionBedding1;
        private float mConversionBedding2;
        private float mConversionBedding3;
        private float mConversionBedding4;

        /// <summary>
        /// Compacted bedding volumes in cubic feet, recomputed by each UpdateResults call and later
        /// converted to cubic yards in GatherCurrentTrenchData.
        /// </summary>
        private float mBedding1Volume;
        private float mBedding2Volume;
        private float mBedding3Volume;
        private float mBedding4Volume;

        /// <summary>
        /// Bedding weights in short tons, computed together with the volumes.
        /// </summary>
        private float mBedding1Weight;
        private float mBedding2Weight;
        private float mBedding3Weight;
        private float mBedding4Weight;

        /// <summary>
        /// 27 cubic feet make one cubic yard, so 270 cubic feet times this factor gives 10 cubic
        /// yards; the other factors multiply imperial values into metric and are divided out on
        /// input.
        /// </summary>
        internal const float FactorCubicFeetToCubicYards = (1f / 27f);
        internal const float FactorLinearFeetToMeters = .3048f;
        internal const float FactorInchesToCentimeters = 2.54f;
        internal const float FactorCubicYardsToCubicMeters = .764554860f;
        internal const float FactorTonsToMetricTons = .90718472f;

        /// <summary>
        /// Only the buttons are wired here; the input fields, radio buttons and check boxes are
        /// hooked up later by BindControls from CommonInit.
        /// </summary>
        public TrenchCalculatorDialog()
        {
            RecurseSetDecimalPrecision(this);

            // Buttons
            btnCancel.Click += new EventHandler(HandleCancel);
            btnOK.Click += new EventHandler(HandleOK);
            btnLoadConfiguration.Click += new EventHandler(HandleLoadConfig);
            btnSaveConfiguration.Click += new EventHandler(HandleSaveConfig);

            // The metric toggle only changes how values are displayed; the renderer values stay
            // imperial.
            btnToggleMetric.Click += new EventHandler(btnToggleMetric_Click);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        private void ShowHelp()
        {
        }

        /// <summary>
        /// Cost-item mode: loads the trench configuration saved against this cost item in its job,
        /// which may be none, and keeps the load and save buttons visible.
        /// </summary>
        public void Init(CostItem costItem)
        {
            mCostItem = costItem;

            // Looked up by the cost item's UID, so each cost item has at most the one
            // configuration this call returns.
            TrenchCalc trenchCalc = TrenchCalcFactory.GetFactory().GetTrenchCalcForCostItem(mCostItem.JobAttachedTo, mCostItem.UID);

            CommonInit(mCostItem.JobAttachedTo, trenchCalc, false);
        }

        /// <summary>
        /// Library mode: edits a library configuration directly, so loading or saving other named
        /// configurations is hidden and mCostItem stays null.
        /// </summary>
        public void Init(TrenchCalc libraryTrenchCalc, bool isNew)
        {
            btnLoadConfiguration.Visible = btnSaveConfiguration.Visible = false;

            CommonInit(libraryTrenchCalc.JobAttachedTo, libraryTrenchCalc, isNew);
        }

        /// <summary>
        /// The order of steps matters: the unit mode is read before labels and values are
        /// formatted, the lookup controllers are created before LoadConfig sets their selection,
        /// and the event handlers are wired last.
        /// </summary>
        private void CommonInit(Job job, TrenchCalc trenchCalc, bool isNew)
        {
            mIsNew = isNew;

            // The mode is a shared factory-level setting, so a new dialog opens in whichever mode
            // the previous one was toggled to.
            mIsMetric = TrenchCalcFactory.IsMetricDisplay;

            RecurseUpdateUnitLabels(this);

            BindLookUps(job);

            // Fills the renderer and text boxes from the configuration through
            // UpdateControls(true).
            LoadConfig(trenchCalc);

            // Wired after the first fill, so the check boxes set during LoadConfig do not run
            // their exclusion handlers and the radio buttons do not trigger a second refresh.
            BindControls();

            UserInterface.Utility.OnHideAllSelectionRegisters();
        }

        /// <summary>
        /// All three lookups draw from the job's resources with the New button hidden; only the
        /// bedding lookups report changes, which store the picked UID for the current bedding
        /// level.
        /// </summary>
        private void BindLookUps(Job job)
        {
            // The pipe lookup has no change handler; its selection is read only when
            // GatherCurrentTrenchData runs.
            mLookUpControllerPipeQuantity = new BusinessObjectLookUpController(
                job, ResourceFactory.GetFactory(), null, lkupPipeQuantityResource, true);
            mLookUpControllerPipeQuantity.CanDisplayNewButton = false;
            mLookUpControllerPipeQuantity.IsPickRegister = true;

            // Added picker image to existing Add privilege 
            SetupLookUpImage(lkupPipeQuantityResource);

            mLookUpControllerBeddingVolumeResource = new BusinessObjectLookUpController(
                job, ResourceFactory.GetFactory(), null, lkupBeddingVolumeResource, true);
            mLookUpControllerBeddingVolumeResource.CanDisplayNewButton = false;
            mLookUpControllerBeddingVolumeResource.BusinessObjectChanged += new BusinessObjectChangedEventHandler(mLookUpControllerBeddingVolumeResource_BusinessObjectChanged);
            mLookUpControllerBeddingVolumeResource.IsPickRegister = true;

            // Added picker image to existing Add privilege 
            SetupLookUpImage(lkupBeddingVolumeResource);

            mLookUpControllerBeddingWeightResource = new BusinessObjectLookUpController(
                job, ResourceFactory.GetFactory(), null, lkupBeddingWeightResource, true);
            mLookUpControllerBeddingWeightResource.CanDisplayNewButton = false;
            mLookUpControllerBeddingWeightResource.BusinessObjectChanged += new BusinessObjectChangedEventHandler(mLookUpControllerBeddingWeightResource_BusinessObjectChanged);
            mLookUpControllerBeddingWeightResource.IsPickRegister = true;
            SetupLookUpImage(lkupBeddingWeightResource);
        }

        /// <summary>
        /// Turns the lookup's first editor button into a glyph button carrying the picker image on
        /// its left; the count check avoids indexing an editor that has no buttons.
        /// </summary>
        private void SetupLookUpImage(LookUpEditEx lookUpEdit)
        {
            // Added picker image to existing Add privilege 
            if (lookUpEdit.Properties.Buttons.Count > 0)
            {

                // The same picker image is fetched for each of the three lookups.
                Image pickerImage = ImageUtility.GetPickerImage("Resources.svg", true);
                EditorButton pickerButton = lookUpEdit.Properties.Buttons[0];
                pickerButton.Kind = ButtonPredefines.Glyph; // Image displays next to Dropdown arrow
                pickerButton.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleLeft; // Set to left!
                pickerButton.Image = pickerImage;
            }
        }

        /// <summary>
        /// Each text box recalculates only on validation, so results follow a field after focus
        /// leaves it, not on every keystroke.
        /// </summary>
        private void BindControls()
        {
            txtHingeHeight.Validating += new System.ComponentModel.CancelEventHandler(txtHingeHeight_Validating);
            txtTrenchDepth.Validating += new System.ComponentModel.CancelEventHandler(txtTrenchDepth_Validating);
            txtBeddingElevation.Validating += new System.ComponentModel.CancelEventHandler(txtBeddingElevation_Validating);
            txtTrenchSlope.Validating += new System.ComponentModel.CancelEventHandler(txtTrenchSlope_Validating);
            txtTrenchWidth.Validating += new System.ComponentModel.CancelEventHandler(txtTrenchWidth_Validating);
            txtPipeDepth.Validating += new System.ComponentModel.CancelEventHandler(txtPipeDepth_Validating);
            txtPipeDiameter.Validating += new System.ComponentModel.CancelEventHandler(txtPipeDiameter_Validating);
            txtLength.Validating += new System.ComponentModel.CancelEventHandler(txtLength_Validating);
            txtSwellFactor.Validating += new System.ComponentModel.CancelEventHandler(txtSwellFactor_Validating);
            txtWasteFactor.Validating += new System.ComponentModel.CancelEventHandler(txtWasteFactor_Validating);
            txtBeddingConversion.Validating += new System.ComponentModel.CancelEventHandler(txtBeddingConversion_Validating);
            txtCompactionBedding.Validating += new System.ComponentModel.CancelEventHandler(txtCompactionBedding_Validating);

            // All four radio buttons share one handler, which reads whichever button is checked at
            // the moment it runs.
            rbBedding1.CheckedChanged += new EventHandler(rbBedding_CheckedChanged);
            rbBedding2.CheckedChanged += new EventHandler(rbBedding_CheckedChanged);
            rbBedding3.CheckedChanged += new EventHandler(rbBedding_CheckedChanged);
            rbBedding4.CheckedChanged += new EventHandler(rbBedding_CheckedChanged);

            // The two quantity check boxes exclude each other through their handlers; both may be
            // unchecked.
            cbPopulateExcavatedCostItemQuantity.CheckStateChanged += new EventHandler(cbPopulateExcavatedCostItemQuantity_CheckStateChanged);
            cbPopulateCostItemQuantity.CheckStateChanged += new EventHandler(cbPopulateCostItemQuantity_CheckStateChanged);
        }

        /// <summary>
        /// Instance shortcut using the "n" format and the dialog's current mode.
        /// </summary>
        private string NumberToString(Measure measure, double value)
        {
            return NumberToString(measure, value, "n", mIsMetric);
        }

        /// <summary>
        /// Converts an imperial value to the display unit by multiplying, then formats it; for
        /// example 10 feet as Length in metric mode gives 10 × 0.3048 = 3.048, shown as "3.05" with
        /// a two-digit "n" format. In imperial mode or for Unit the value is formatted as is.
        /// </summary>
        public static string NumberToString(Measure measure, double value, string format, bool isMetric)
        {
            string returnValue = null;
            // Unit short-circuits here, so the metric branches below never see it.
            if (!isMetric || measure == Measure.Unit)
            {
                returnValue = value.ToString(format);
            }
            else
            {
                if (measure == Measure.Length)
                {
                    returnValue = (value * TrenchCalculatorDialog.FactorLinearFeetToMeters).ToString(format);
                }
                else if (measure == Measure.ShortLength)
                {
                    returnValue = (value * TrenchCalculatorDialog.FactorInchesToCentimeters).ToString(format);
                }
                else if (measure == Measure.Volume)
                {
                    returnValue = (value * TrenchCalculatorDialog.FactorCubicYardsToCubicMeters).ToString(format);
                }
                else if (measure == Measure.Weight)
                {
                    returnValue = (value * TrenchCalculatorDialog.FactorTonsToMetricTons).ToString(format);
                }
                else if (measure == Measure.WeightPerVolume)
                {
                    // A density needs both factors: 1.5 tons per cubic yard becomes 1.5 × 0.90718
                    // / 0.76455 ≈ 1.78 metric tons per cubic meter.
                    returnValue = (value * (TrenchCalculatorDialog.FactorTonsToMetricTons / TrenchCalculatorDialog.FactorCubicYardsToCubicMeters)).ToString(format);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Inverse of NumberToString: parses the display text and divides by the same factor, so
        /// "3.048" entered as Length in metric mode returns 10 feet.
        /// </summary>
        private float StringToNumber(Measure measure, string text)
        {
            float returnValue = 0;
            // Text that does not parse yields 0, which then flows into the renderer or the saved
            // data as a zero value.
            bool success = float.TryParse(text, out returnValue);
            // Conversion is skipped on a failed parse, in imperial mode and for Unit, returning
            // the parsed (or zero) value directly.
            if (success && mIsMetric && measure != Measure.Unit)
            {
                if (measure == Measure.Length)
                {
                    returnValue = returnValue / TrenchCalculatorDialog.FactorLinearFeetToMeters;
                }
                else if (measure == Measure.ShortLength)
                {
                    returnValue = returnValue / TrenchCalculatorDialog.FactorInchesToCentimeters;
                }
                else if (measure == Measure.Volume)
                {
                    returnValue = returnValue / TrenchCalculatorDialog.FactorCubicYardsToCubicMeters;
                }
                else if (measure == Measure.Weight)
                {
                    returnValue = returnValue / TrenchCalculatorDialog.FactorTonsToMetricTons;
                }
                else if (measure == Measure.WeightPerVolume)
                {
                    // Reverses the density factor, so 1.78 entered in metric mode comes back as
                    // about 1.5 tons per cubic yard.
                    returnValue = returnValue / (TrenchCalculatorDialog.FactorTonsToMetricTons / TrenchCalculatorDialog.FactorCubicYardsToCubicMeters);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Flips the mode, saves it as the shared default, relabels every tagged unit label, and
        /// reformats the texts from the renderer without reloading mTrenchCalc, so edits made since
        /// loading are kept.
        /// </summary>
        private void btnToggleMetric_Click(object sender, EventArgs e)
        {
            mIsMetric = !mIsMetric;
            // Stored back to the factory so the next dialog opens in this mode.
            TrenchCalcFactory.IsMetricDisplay = mIsMetric;
            RecurseUpdateUnitLabels(this);
            // false keeps the typed swell and waste texts, which are plain numbers and need no
            // conversion.
            UpdateControls(false);
        }

        /// <summary>
        /// Full refresh that first copies mTrenchCalc into the renderer and cached fields.
        /// </summary>
        private void UpdateControls()
        {
            UpdateControls(true);
        }

        /// <summary>
        /// When reloadTrench is true, values are copied from mTrenchCalc into the renderer and the
        /// cached bedding fields. After that, the text boxes are rebuilt from the renderer, which
        /// is the working copy for the whole dialog; swell and waste are reloaded only with it.
        /// </summary>
        private void UpdateControls(bool reloadTrench)
        {
            // With a null mTrenchCalc the renderer and cached bedding values are left as they are,
            // and only the texts are rebuilt.
            if (reloadTrench && mTrenchCalc != null)
            {
                TrenchCalc ct = mTrenchCalc;

                this.trenchRendererControl1.TrenchDepth = (float)ct.TrenchDepth;
                this.trenchRendererControl1.TrenchLength = (float)ct.TrenchLength;
                this.trenchRendererControl1.TrenchSlope = (float)ct.TrenchSlope;
                this.trenchRendererControl1.TrenchWidth = (float)ct.TrenchWidth;

                this.trenchRendererControl1.Bedding1Elevation = (float)ct.Bedding1Elevation;
                this.trenchRendererControl1.Bedding2Elevation = (float)ct.Bedding2Elevation;
                this.trenchRendererControl1.Bedding3Elevation = (float)ct.Bedding3Elevation;
                this.trenchRendererControl1.Bedding4Elevation = (float)ct.Bedding4Elevation;

                this.trenchRendererControl1.PipeDiameter = (float)ct.PipeDiameter;
                this.trenchRendererControl1.PipeElevation = (float)ct.PipeDepth;

                this.trenchRendererControl1.HingeElevation = (float)ct.HingeHeight;

                // Bedding properties cached for use with different radio buttons...
                mConversionBedding1 = (float)ct.Bedding1Conversion;
                mConversionBedding2 = (float)ct.Bedding2Conversion;
                mConversionBedding3 = (float)ct.Bedding3Conversion;
                mConversionBedding4 = (float)ct.Bedding4Conversion;

                mCompactionBedding1 = (float)ct.Bedding1Compaction;
                mCompactionBedding2 = (float)ct.Bedding2Compaction;
                mCompactionBedding3 = (float)ct.Bedding3Compaction;
                mCompactionBedding4 = (float)ct.Bedding4Compaction;

                // The quantity check boxes are restored only for a configuration tied to a cost
                // item; library configurations leave them as they are.
                if (ct.CostItemUID != System.Guid.Empty)
                {
                    cbPopulateCostItemQuantity.Checked = ct.UseNeatLineQuantity;
                    cbPopulateExcavatedCostItemQuantity.Checked = ct.UseWithSwellQuantity;
                }

            }

            // Each box is formatted from the renderer, not from mTrenchCalc, so a metric toggle
            // redisplays the current edits in the new unit.
            txtLength.Text = NumberToString(Measure.Length, this.trenchRendererControl1.TrenchLength);
            txtTrenchWidth.Text = NumberToString(Measure.Length, this.trenchRendererControl1.TrenchWidth);
            txtTrenchDepth.Text = NumberToString(Measure.Length, this.trenchRendererControl1.TrenchDepth);
            txtHingeHeight.Text = NumberToString(Measure.Length, this.trenchRendererControl1.HingeElevation);
            // Slope is shown as a plain number in both modes.
            txtTrenchSlope.Text = this.trenchRendererControl1.TrenchSlope.ToString("n");

            // Swell and waste have no field in the renderer, so outside a reload their text boxes
            // are the only copy and are left untouched.
            if (reloadTrench)
            {
                txtSwellFactor.Text = mTrenchCalc == null ? 0.0.ToString("n") : mTrenchCalc.SwellFactor.ToString("n");
            }

            txtPipeDiameter.Text = NumberToString(Measure.ShortLength, this.trenchRendererControl1.PipeDiameter);
            txtPipeDepth.Text = NumberToString(Measure.ShortLength, this.trenchRendererControl1.PipeElevation);

            if (reloadTrench)
            {
                txtWasteFactor.Text = mTrenchCalc == null ? 0.0.ToString("n") : mTrenchCalc.WasteFactor.ToString("n");
            }

            UpdateBeddingControls();

            UpdateResults();
        }

        /// <summary>
        /// Shows elevation, conversion and compaction for the checked bedding level, falling back
        /// to level 4 when none of the first three is checked, and points the two bedding lookups
        /// at that level's stored resources.
        /// </summary>
        private void UpdateBeddingControls()
        {
            // Bedding parameters displayed for which ever bedding level is chosen...

            if (rbBedding1.Checked)
            {
                // Bedding elevations are short lengths, inches or centimeters, unlike the trench
                // dimensions above.
                txtBeddingElevation.Text = NumberToString(Measure.ShortLength, this.trenchRendererControl1.Bedding1Elevation);
                txtBeddingConversion.Text = NumberToString(Measure.WeightPerVolume, mConversionBedding1);
                txtCompactionBedding.Text = mCompactionBedding1.ToString("n");
                lblLiftElevation.Text = UIContent.TrenchCalculatorLiftElevation1;
            }
            else if (rbBedding2.Checked)
            {
                txtBeddingElevation.Text = NumberToString(Measure.ShortLength, this.trenchRendererControl1.Bedding2Elevation);
                txtBeddingConversion.Text = NumberToString(Measure.WeightPerVolume, mConversionBedding2);
                txtCompactionBedding.Text = mCompactionBedding2.ToString("n");
                lblLiftElevation.Text = UIContent.TrenchCalculatorLiftElevation2;
            }
            else if (rbBedding3.Checked)
            {
                txtBeddingElevation.Text = NumberToString(Measure.ShortLength, this.trenchRendererControl1.Bedding3Elevation);
                txtBeddingConversion.Text = NumberToString(Measure.WeightPerVolume, mConversionBedding3);
                txtCompactionBedding.Text = mCompactionBedding3.ToString("n");
                lblLiftElevation.Text = UIContent.TrenchCalculatorLiftElevation3;
            }
            else
            {
                txtBeddingElevation.Text = NumberToString(Measure.ShortLength, this.trenchRendererControl1.Bedding4Elevation);
                txtBeddingConversion.Text = NumberToString(Measure.WeightPerVolume, mConversionBedding4);
                txtCompactionBedding.Text = mCompactionBedding4.ToString("n");
                lblLiftElevation.Text = UIContent.TrenchCalculatorLiftElevation4;
            }

            // Set look ups...
            if (mCostItem != null || mTrenchCalc != null)
            {
                // The cost item's job takes precedence; in library mode the configuration's own
                // job is used, so at least one of the two must be set before the lookups are
                // touched.
                Job job = mCostItem != null ? mCostItem.JobAttachedTo : mTrenchCalc.JobAttachedTo;

                mLookUpControllerBeddingVolumeResource.SelectedValue = ResourceFactory.GetFactory().GetResource(job, this.BeddingVolumeResourceUID);
                mLookUpControllerBeddingWeightResource.SelectedValue = ResourceFactory.GetFactory().GetResource(job, this.BeddingWeightResourceUID);
            }

        }

        /// <summary>
        /// Recomputes every result label and the bedding volume and weight fields from the renderer
        /// and the text boxes; it must run after any input change, because GatherCurrentTrenchData
        /// reads these labels and fields back.
        /// </summary>
        protected void UpdateResults()
        {
            // Renderer volume is treated as cubic feet: 270 cubic feet gives a neat-line volume of
            // 10 cubic yards.
            double trueVolume = this.trenchRendererControl1.TrenchVolume * FactorCubicFeetToCubicYards;
            // Swell is a fraction, not a percent: a swell text of 0.25 turns 10 cubic yards into
            // 12.5.
            double swellVolume = trueVolume + (trueVolume * StringToNumber(Measure.Unit, txtSwellFactor.Text));

            lblTotalExcavationVolume.Text = NumberToString(Measure.Volume, trueVolume);
            lblTotalExcavatedVolume.Text = NumberToString(Measure.Volume, swellVolume);
            // Waste is a percent: a 100-foot trench with waste 5 gives 100 + 100 × 5 / 100 = 105
            // feet of pipe.
            lblTotalPipeQuantity.Text = NumberToString(Measure.Length, this.trenchRendererControl1.TrenchLength + this.trenchRendererControl1.TrenchLength * StringToNumber(Measure.Unit, txtWasteFactor.Text) / 100);

            // Convert and store bedding volume (cubic feet for all four bedding layers)...
            mBedding1Volume = this.trenchRendererControl1.Lift1Volume + this.trenchRendererControl1.Lift1Volume * mCompactionBedding1 / 100;
            // Weight uses the compacted volume in cubic yards times the level's density: a
            // 54-cubic-foot lift with 10 compaction becomes 59.4 cubic feet, 2.2 cubic yards, and
            // at 1.5 tons per cubic yard 3.3 tons.
            mBedding1Weight = mBedding1Volume * FactorCubicFeetToCubicYards * mConversionBedding1;

            mBedding2Volume = this.trenchRendererControl1.Lift2Volume + this.trenchRendererControl1.Lift2Volume * mCompactionBedding2 / 100;
            mBedding2Weight = mBedding2Volume * FactorCubicFeetToCubicYards * mConversionBedding2;

            mBedding3Volume = this.trenchRendererControl1.Lift3Volume + this.trenchRendererControl1.Lift3Volume * mCompactionBedding3 / 100;
            mBedding3Weight = mBedding3Volume * FactorCubicFeetToCubicYards * mConversionBedding3;

            mBedding4Volume = this.trenchRendererControl1.Lift4Volume + this.trenchRendererControl1.Lift4Volume * mCompactionBedding4 / 100;
            mBedding4Weight = mBedding4Volume * FactorCubicFeetToCubicYards * mConversionBedding4;

            // Display the bedding parameters for chosen control and level...
            if (rbBedding1.Checked)
            {
                // Only the checked level is displayed, but all four were recomputed above so every
                // level is current when the data is gathered.
                lblBeddingVolume.Text = NumberToString(Measure.Volume, mBedding1Volume * FactorCubicFeetToCubicYards);
                lblBeddingWeight.Text = NumberToString(Measure.Weight, mBedding1Weight);
            }
            else if (rbBedding2.Checked)
            {
                lblBeddingVolume.Text = NumberToString(Measure.Volume, mBedding2Volume * FactorCubicFeetToCubicYards);
                lblBeddingWeight.Text = NumberToString(Measure.Weight, mBedding2Weight);
            }
            else if (rbBedding3.Checked)
            {
                lblBeddingVolume.Text = NumberToString(Measure.Volume, mBedding3Volume * FactorCubicFeetToCubicYards);
                lblBeddingWeight.Text = NumberToString(Measure.Weight, mBedding3Weight);
            }
            else
            {
                lblBeddingVolume.Text = NumberToString(Measure.Volume, mBedding4Volume * FactorCubicFeetToCubicYards);
                lblBeddingWeight.Text = NumberToString(Measure.Weight, mBedding4Weight);
            }

        }

        /// <summary>
        /// Walks the whole control tree depth first and rewrites the text of any control whose Tag
        /// names a unit kind; controls without a string Tag are left alone but their children are
        /// still visited.
        /// </summary>
        private void RecurseUpdateUnitLabels(Control c)
        {
            // The tags are exact, case-sensitive matches, so a control whose tag differs at all
            // keeps its designer text.
            string tag = c.Tag as string;
            if (tag != null)
            {
                if (tag == "InputLength")
                {
                    c.Text = mIsMetric ? UIContent.TrenchCalculatorUnitInputMeters : UIContent.TrenchCalculatorUnitInputFeet;
                }
                if (tag == "InputShortLength")
                {
                    c.Text = mIsMetric ? UIContent.TrenchCalculatorUnitInputCentimeters : UIContent.TrenchCalculatorUnitInputInches;
                }
                if (tag == "ResultLength")
                {
                    c.Text = mIsMetric ? UIContent.TrenchCalculatorUnitResultMeters : UIContent.TrenchCalculatorUnitResultLinearFeet;
                }
                if (tag == "ResultVolume")
                {
                    c.Text = mIsMetric ? UIContent.TrenchCalculatorUnitResultCubicMeters : UIContent.TrenchCalculatorUnitResultCubicYards;
                }
                if (tag == "ResultWeight")
                {
                    c.Text = mIsMetric ? UIContent.TrenchCalculatorUnitResultMetricTons : UIContent.TrenchCalculatorUnitResultEnglishTons;
                }
                if (tag == "ConversionFactor")
                {
                    c.Text = mIsMetric ? UIContent.TrenchCalculatorLabelConversionFactorMetric : UIContent.TrenchCalculatorLabelConversionFactorEnglish;
                }
            }

            // Recursion covers nested panels and group boxes, so tagged labels can sit at any
            // depth.
            foreach (Control child in c.Controls)
            {
                RecurseUpdateUnitLabels(child);
            }
        }

        /// <summary>
        /// Cancelling a new library configuration requests its deletion, so the newly created entry
        /// is not left behind.
        /// </summary>
        private void HandleCancel(object sender, EventArgs e)
        {
            // Existing configurations and cost-item mode cancel without touching stored data.
            if (mIsNew && mTrenchCalc != null)
            {
                try
                {
                    mTrenchCalc.VerifyCanBeDeleted();
                }
                catch (BusinessObjectDeleteException ex)
                {
                    ErrorHandler.Instance.ShowError(
                        UIContent.Attention, ex.Message, ex.DetailedMessage);
                }

                // The delete request is issued after the check, whether or not the check raised
                // the error shown above.
                BusinessObjectFactory.RequestWork(
                    new Job[] { mTrenchCalc.JobAttachedTo },
                    mTrenchCalc, "Delete", true, false, "Delete " + mTrenchCalc.ToString());
            }
        }

        /// <summary>
        /// Collects the current values once and then either saves and applies them to the cost
        /// item, or saves them as the library configuration being edited.
        /// </summary>
        private void HandleOK(object sender, EventArgs args)
        {
            // Gathered values are in imperial units (cubic yards, feet, tons) whatever the display
            // mode.
            TrenchData ctd = GatherCurrentTrenchData();

            if (mCostItem != null)
            {
                Job job = mCostItem.JobAttachedTo;

                // Saves with an empty name tied to the cost item's UID, the same key
                // Init(CostItem) uses to find it again.
                SaveTrenchData(job, ctd, "Save trench configuration to job", string.Empty, mCostItem.UID);

                // EmployTrenchData rescales quantities on this same TrenchData object in place
                // when metric display is on; the save request above is issued before that
                // rescaling.
                EmployTrenchData(job, ctd, "Trench Calculator on Cost Item " + mCostItem.ReadableWbsCode);

                // A non-leaf cost item with any bedding volume resource selected triggers a
                // message, after both requests have been issued.
                if (!mCostItem.IsLeaf && (ctd.Bedding1VolumeResourceUID != System.Guid.Empty || ctd.Bedding2VolumeResourceUID != System.Guid.Empty || ctd.Bedding3VolumeResourceUID != System.Guid.Empty || ctd.Bedding4VolumeResourceUID != System.Guid.Empty))
                {
                    ErrorHandler.Instance.ShowError(UIContent.TrenchCalcResourcesNotAssignedSubordinatesTitle, UIContent.TrenchCalcResourcesNotAssignedSubordinates, UIContent.TrenchCalcResourcesNotAssignedSubordinates);
                }
            }
            else
            {
                // The library job is loaded by name, and the save reuses the edited
                // configuration's code so it is stored under the same name.
                Job job = Job.LoadJob("HDLibrary", true, false);
                SaveTrenchData(job, ctd, "Save trench configuration to Library", mTrenchCalc.Code, System.Guid.Empty);
            }
        }

        /// <summary>
        /// Posts a SaveTrenchData work request on the job, passing the data together with the
        /// calculator name, the owning cost item UID (empty for library entries), the current
        /// user's display name and the UTC time; null names become empty strings.
        /// </summary>
        private void SaveTrenchData(Job job, TrenchData data, string taskName, string calcName, System.Guid costItemUID)
        {
            // The arguments are passed positionally in an object array, so their order must match
            // what the factory's SaveTrenchData operation takes.
            BusinessObjectFactory.RequestWork(
                new Job[] { job },
                TrenchCalcFactory.GetFactory(), "SaveTrenchData", true, false,
                taskName ?? string.Empty, new object[] { job, data, calcName ?? string.Empty, costItemUID, DirectoryEntryInfo.CurrentUserNameForDisplay, BusinessObjectFactory.GetUTCTime() });
        }

        /// <summary>
        /// Posts an EmployTrenchData request that applies the quantities to the job; in metric mode
        /// the quantities are first converted so they reach the job in the units on screen.
        /// </summary>
        private void EmployTrenchData(Job job, TrenchData data, string taskName)
        {
            // For example a cost item quantity of 10 cubic yards is sent as about 7.65 cubic
            // meters, and 105 feet of pipe as 32.0 meters.
            if (mIsMetric)
            {
                data.CostItemQuantity = data.CostItemQuantity * TrenchCalculatorDialog.FactorCubicYardsToCubicMeters;
                data.PipeResourceQuantity = data.PipeResourceQuantity * TrenchCalculatorDialog.FactorLinearFeetToMeters;

                data.Bedding1VolumeResourceQuantity = data.Bedding1VolumeResourceQuantity * TrenchCalculatorDialog.FactorCubicYardsToCubicMeters;
                data.Bedding1WeightResourceQuantity = data.Bedding1WeightResourceQuantity * TrenchCalculatorDialog.FactorTonsToMetricTons;

                data.Bedding2VolumeResourceQuantity = data.Bedding2VolumeResourceQuantity * TrenchCalculatorDialog.FactorCubicYardsToCubicMeters;
                data.Bedding2WeightResourceQuantity = data.Bedding2WeightResourceQuantity * TrenchCalculatorDialog.FactorTonsToMetricTons;

                data.Bedding3VolumeResourceQuantity = data.Bedding3VolumeResourceQuantity * TrenchCalculatorDialog.FactorCubicYardsToCubicMeters;
                data.Bedding3WeightResourceQuantity = data.Bedding3WeightResourceQuantity * TrenchCalculatorDialog.FactorTonsToMetricTons;

                data.Bedding4VolumeResourceQuantity = data.Bedding4VolumeResourceQuantity * TrenchCalculatorDialog.FactorCubicYardsToCubicMeters;
                data.Bedding4WeightResourceQuantity = data.Bedding4WeightResourceQuantity * TrenchCalculatorDialog.FactorTonsToMetricTons;
            }
            // Elevations, dimensions and factors are not rescaled, only the quantity fields above.
            BusinessObjectFactory.RequestWork(
                new Job[] { job },
                TrenchCalcFactory.GetFactory(), "EmployTrenchData", true, false,
                taskName, new object[] { job, data });
        }

        // Gather current data on all data parameters and resources...
        private TrenchData GatherCurrentTrenchData()
        {
            // Every value is read from the renderer, the cached bedding fields or the result
            // labels, so UpdateResults must have run since the last input change.
            TrenchData data = new TrenchData();

            if (mCostItem != null)
            {
                data.CostItemUID = mCostItem.UID;
            }

            // Bedding Resources...
            BusinessObject resource = mLookUpControllerPipeQuantity.SelectedValue;
            // With nothing picked the pipe resource UID keeps the TrenchData default.
            if (resource != null)
            {
                data.PipeResourceUID = resource.UID;
            }
            // Read back from the formatted label, so the quantity is the displayed, rounded value
            // converted back to feet.
            data.PipeResourceQuantity = StringToNumber(Measure.Length, lblTotalPipeQuantity.Text);

            // If the button is selected, populate CI Estimated Quantity Field
            // Store the values, the avaliability is controlled by SetCostItemQuantity...
            data.Bedding1VolumeResourceUID = mBedding1VolumeResourceUID;
            // Bedding volumes are held in cubic feet and stored here in cubic yards; weights are
            // already in tons.
            data.Bedding1VolumeResourceQuantity = mBedding1Volume * FactorCubicFeetToCubicYards;
            data.Bedding1WeightResourceUID = mBedding1WeightResourceUID;
            data.Bedding1WeightResourceQuantity = mBedding1Weight;

            data.Bedding2VolumeResourceUID = mBedding2VolumeResourceUID;
            data.Bedding2VolumeResourceQuantity = mBedding2Volume * FactorCubicFeetToCubicYards;
            data.Bedding2WeightResourceUID = mBedding2WeightResourceUID;
            data.Bedding2WeightResourceQuantity = mBedding2Weight;

            data.Bedding3VolumeResourceUID = mBedding3VolumeResourceUID;
            data.Bedding3VolumeResourceQuantity = mBedding3Volume * FactorCubicFeetToCubicYards;
            data.Bedding3WeightResourceUID = mBedding3WeightResourceUID;
            data.Bedding3WeightResourceQuantity = mBedding3Weight;

            data.Bedding4VolumeResourceUID = mBedding4VolumeResourceUID;
            data.Bedding4VolumeResourceQuantity = mBedding4Volume * FactorCubicFeetToCubicYards;
            data.Bedding4WeightResourceUID = mBedding4WeightResourceUID;
            data.Bedding4WeightResourceQuantity = mBedding4Weight;

            // Cost Item Quantities...
            // Either the Neat line or Excavate volumes are placed in the CI.Quantity Field...
            if (cbPopulateCostItemQuantity.Checked)
            {
                // The neat-line volume is used when that box is checked; the labels are parsed
                // back to cubic yards.
                data.SetCostItemQuantity = true;
                data.CostItemQuantity = StringToNumber(Measure.Volume, lblTotalExcavationVolume.Text);
            }
            // Checked after the neat-line case, so if both were somehow checked the with-swell
            // volume would win; the check box handlers normally keep only one checked.
            if (cbPopulateExcavatedCostItemQuantity.Checked)
            {
                data.SetCostItemQuantity = true;
                data.CostItemQuantity = StringToNumber(Measure.Volume, lblTotalExcavatedVolume.Text);
            }

            // Global Data...
            data.Bedding1Elevation = this.trenchRendererControl1.Bedding1Elevation;
            // Geometry is copied in imperial units straight from the renderer, which holds it in
            // the units UpdateControls loads back.
            data.Bedding2Elevation = this.trenchRendererControl1.Bedding2Elevation;
            data.Bedding3Elevation = this.trenchRendererControl1.Bedding3Elevation;
            data.Bedding4Elevation = this.trenchRendererControl1.Bedding4Elevation;

            data.TrenchLength = this.trenchRendererControl1.TrenchLength;
            data.PipeDepth = this.trenchRendererControl1.PipeElevation;
            data.PipeDiameter = this.trenchRendererControl1.PipeDiameter;
            data.TrenchDepth = this.trenchRendererControl1.TrenchDepth;
            data.TrenchWidth = this.trenchRendererControl1.TrenchWidth;
            data.TrenchSlope = this.trenchRendererControl1.TrenchSlope;
            data.HingeElevation = this.trenchRendererControl1.HingeElevation;

            data.Bedding1Conversion = mConversionBedding1;
            data.Bedding2Conversion = mConversionBedding2;
            data.Bedding3Conversion = mConversionBedding3;
            data.Bedding4Conversion = mConversionBedding4;

            data.Bedding1Compaction = mCompactionBedding1;
            data.Bedding2Compaction = mCompactionBedding2;
            data.Bedding3Compaction = mCompactionBedding3;
            data.Bedding4Compaction = mCompactionBedding4;

            // Swell and waste come from their text boxes as plain numbers, since the renderer does
            // not store them.
            data.WasteFactor = StringToNumber(Measure.Unit, txtWasteFactor.Text);
            data.SwellFactor = StringToNumber(Measure.Unit, txtSwellFactor.Text);

            // Hold "neat line" and "with swell" quantities and the associated check box values...
            data.CostItemNeatLineQuantity = StringToNumber(Measure.Volume, lblTotalExcavationVolume.Text);
            // Both volumes and both check box states are stored, so a reload can restore either
            // choice.
            data.UseNeatLineQuantity = cbPopulateCostItemQuantity.Checked;
            data.CostItemWithSwellQuantity = StringToNumber(Measure.Volume, lblTotalExcavatedVolume.Text);
            data.UseWithSwellQuantity = cbPopulateExcavatedCostItemQuantity.Checked;

            // The caller owns the returned object; EmployTrenchData may rescale its quantities in
            // place.
            return data;
        }

        /// <summary>
        /// Loads a named configuration from the library job and displays it; nothing happens when
        /// the library job cannot be loaded.
        /// </summary>
        private void LoadConfig(string configName)
        {
            Job libraryJob = Job.LoadJob("HDLibrary", true, false);
            if (libraryJob != null)
            {
                LoadConfig(TrenchCalcFactory.GetFactory().GetTrenchCalc(libraryJob, configName));
            }
        }

        /// <summary>
        /// Replaces the loaded configuration and reloads everything from it; a null trench leaves
        /// the renderer's values and refreshes only the texts.
        /// </summary>
        private void LoadConfig(TrenchCalc trench)
        {
            mTrenchCalc = trench;

            // The parameterless overload reloads from mTrenchCalc, so fields edited since the last
            // load are overwritten.
            UpdateControls();
        }

        /// <summary>
        /// Lets the user pick a saved configuration from the library job and replace the current
        /// inputs with it.
        /// </summary>
        private void HandleLoadConfig(object sender, EventArgs args)
        {
            Job libraryJob = Job.LoadJob("HDLibrary", true, false);
            if (libraryJob != null)
            {
                // The selection register lists the factory's trench configurations in the library
                // job.
                SelectionRegister register = DialogManager.Instance.ShowSelectionRegisterDialog(libraryJob, TrenchCalcFactory.GetFactory(), false, this);

                // Cancelling the register leaves the current inputs untouched.
                if (!register.Cancelled)
                {
                    LoadConfig((TrenchCalc)register.SelectedRow);
                }
            }
        }

        /// <summary>
        /// Saves the current inputs as a named library configuration, offering the loaded
        /// configuration's code as the default name and asking before replacing an existing one.
        /// </summary>
        private void HandleSaveConfig(object sender, EventArgs args)
        {
            // A null code shows the name dialog without a suggested name.
            TrenchNameDialog nameDialog = new TrenchNameDialog((mTrenchCalc == null) ? null : mTrenchCalc.Code);

            if (nameDialog.ShowDialog(this) == DialogResult.OK)
            {
                Job libraryJob = Job.LoadJob("HDLibrary", true, false);
                // A null name skips the overwrite check, and SaveTrenchData then sends an empty
                // name.
                if (nameDialog.TrenchName != null)
                {
                    if (TrenchCalcFactory.GetFactory().GetTrenchCalc(libraryJob, nameDialog.TrenchName) != null)
                    {
                        // The prompt defaults to No, so pressing Enter keeps the existing
                        // configuration and abandons the save.
                        if (DialogResult.No == Utility.MessageBoxShow(this, string.Format(UIContent.TrenchCalculatorDialogPromptOverwrite, nameDialog.TrenchName), UIContent.PromptTitleOverwrite, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
                        {
                            return;
                        }
                    }
                }
                // The current inputs are gathered at save time, so the library copy matches what
                // is on screen, in imperial units.
                SaveTrenchData(libraryJob, GatherCurrentTrenchData(), "Save trench configuration to Library", nameDialog.TrenchName, System.Guid.Empty);
            }
        }

        /// <summary>
        /// Stores the picked volume resource for the checked bedding level only; clearing the
        /// lookup stores an empty UID.
        /// </summary>
        private void mLookUpControllerBeddingVolumeResource_BusinessObjectChanged(object sender, BusinessObject newValue)
        {
            this.BeddingVolumeResourceUID = (newValue != null) ? newValue.UID : System.Guid.Empty;
        }

        /// <summary>
        /// Same as above for the weight resource of the checked level.
        /// </summary>
        private void mLookUpControllerBeddingWeightResource_BusinessObjectChanged(object sender, BusinessObject newValue)
        {
            this.BeddingWeightResourceUID = (newValue != null) ? newValue.UID : System.Guid.Empty;
        }

        /// <summary>
        /// Like the other validators, it acts only when the user changed the text, converts it into
        /// the renderer's imperial units and recomputes the results.
        /// </summary>
        private void txtLength_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The Modified flag is cleared below, so a second validation without a new edit does
            // no work.
            if (txtLength.Modified)
            {
                this.trenchRendererControl1.TrenchLength = StringToNumber(Measure.Length, txtLength.Text);

                UpdateResults();

                // Cleared after the update so the next edit is detected again.
                txtLength.Modified = false;
            }
        }

        /// <summary>
        /// Waste has no renderer field; its text is read directly by UpdateResults and
        /// GatherCurrentTrenchData.
        /// </summary>
        private void txtWasteFactor_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (txtWasteFactor.Modified)
            {
                UpdateResults();

                txtWasteFactor.Modified = false;
            }
        }

        /// <summary>
        /// Pipe diameter and depth are short lengths, so inches or centimeters are expected.
        /// </summary>
        private void txtPipeDiameter_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (txtPipeDiameter.Modified)
            {
                this.trenchRendererControl1.PipeDiameter = StringToNumber(Measure.ShortLength, txtPipeDiameter.Text);

                UpdateResults();

                txtPipeDiameter.Modified = false;
            }
        }

        /// <summary>
        /// The text feeds the renderer's pipe elevation, which GatherCurrentTrenchData saves as
        /// PipeDepth.
        /// </summary>
        private void txtPipeDepth_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (txtPipeDepth.Modified)
            {
                this.trenchRendererControl1.PipeElevation = StringToNumber(Measure.ShortLength, txtPipeDepth.Text);

                UpdateResults();

                txtPipeDepth.Modified = false;
            }
        }

        /// <summary>
        /// Width is entered in feet or meters.
        /// </summary>
        private void txtTrenchWidth_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (txtTrenchWidth.Modified)
            {
                this.trenchRendererControl1.TrenchWidth = StringToNumber(Measure.Length, txtTrenchWidth.Text);

                UpdateResults();

                txtTrenchWidth.Modified = false;
            }
        }

        /// <summary>
        /// A trench made shallower than the hinge pulls the hinge down with it, keeping the hinge
        /// no higher than the depth.
        /// </summary>
        private void txtTrenchDepth_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (txtTrenchDepth.Modified)
            {
                this.trenchRendererControl1.TrenchDepth = StringToNumber(Measure.Length, txtTrenchDepth.Text);

                // For example, with the hinge at 6 feet, a new depth of 4 moves the hinge to 4 and
                // rewrites its text box.
                if (this.trenchRendererControl1.TrenchDepth < this.trenchRendererControl1.HingeElevation)
                {
                    this.trenchRendererControl1.HingeElevation = this.trenchRendererControl1.TrenchDepth;
                    txtHingeHeight.Text = NumberToString(Measure.Length, this.trenchRendererControl1.HingeElevation);
                }

                UpdateResults();

                txtTrenchDepth.Modified = false;
            }
        }

        /// <summary>
        /// Slope is a plain number capped below 90; an entry of 95 is stored and shown as 89, and
        /// smaller values pass through unchanged.
        /// </summary>
        private void txtTrenchSlope_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (txtTrenchSlope.Modified)
            {
                var tempSlope = StringToNumber(Measure.Unit, txtTrenchSlope.Text);

                // A value of exactly 90 is capped as well.
                if (tempSlope >= 90)
                {
                    this.trenchRendererControl1.TrenchSlope = 89;
                    txtTrenchSlope.Text = this.trenchRendererControl1.TrenchSlope.ToString();
                }
                else
                {
                    this.trenchRendererControl1.TrenchSlope = tempSlope;
                }


                UpdateResults();

                txtTrenchSlope.Modified = false;
            }
        }

        /// <summary>
        /// The hinge cannot exceed the trench depth: with a depth of 8 feet an entry of 10 becomes
        /// 8 and the box is rewritten; lower values, including zero, are kept.
        /// </summary>
        private void txtHingeHeight_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (txtHingeHeight.Modified)
            {
                var hingeInput = StringToNumber(Measure.Length, txtHingeHeight.Text);

                // Compared in feet after conversion, so the cap works the same in metric mode.
                if (hingeInput > this.trenchRendererControl1.TrenchDepth)
                {
                    this.trenchRendererControl1.HingeElevation = this.trenchRendererControl1.TrenchDepth;

                    txtHingeHeight.Text = NumberToString(Measure.Length, this.trenchRendererControl1.HingeElevation);
                }
                else
                {
                    this.trenchRendererControl1.HingeElevation = hingeInput;
                }

                UpdateResults();

                txtHingeHeight.Modified = false;
            }
        }

        /// <summary>
        /// Writes the elevation to whichever bedding level is checked, falling back to level 4.
        /// </summary>
        private void txtBeddingElevation_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (txtBeddingElevation.Modified)
            {
                // Bedding elevations use short-length units like the pipe inputs.
                float value = StringToNumber(Measure.ShortLength, txtBeddingElevation.Text);

                if (rbBedding1.Checked)
                {
                    this.trenchRendererControl1.Bedding1Elevation = value;
                }
                else if (rbBedding2.Checked)
                {
                    this.trenchRendererControl1.Bedding2Elevation = value;
                }
                else if (rbBedding3.Checked)
                {
                    this.trenchRendererControl1.Bedding3Elevation = value;
                }
                else
                {
                    this.trenchRendererControl1.Bedding4Elevation = value;
                }

                UpdateResults();

                txtBeddingElevation.Modified = false;
            }
        }

        /// <summary>
        /// Compaction is a plain percentage stored for the checked level only; the other levels
        /// keep their cached values.
        /// </summary>
        private void txtCompactionBedding_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (txtCompactionBedding.Modified)
            {
                if (rbBedding1.Checked)
                {
                    mCompactionBedding1 = StringToNumber(Measure.Unit, txtCompactionBedding.Text);
                }
                else if (rbBedding2.Checked)
                {
                    mCompactionBedding2 = StringToNumber(Measure.Unit, txtCompactionBedding.Text);
                }
                else if (rbBedding3.Checked)
                {
                    mCompactionBedding3 = StringToNumber(Measure.Unit, txtCompactionBedding.Text);
                }
                else
                {
                    mCompactionBedding4 = StringToNumber(Measure.Unit, txtCompactionBedding.Text);
                }

                UpdateResults();

                txtCompactionBedding.Modified = false;
            }
        }

        /// <summary>
        /// The density is converted back to tons per cubic yard before being cached, so metric
        /// input is stored in imperial units.
        /// </summary>
        private void txtBeddingConversion_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (txtBeddingConversion.Modified)
            {
                if (rbBedding1.Checked)
                {
                    mConversionBedding1 = StringToNumber(Measure.WeightPerVolume, txtBeddingConversion.Text);
                }
                else if (rbBedding2.Checked)
                {
                    mConversionBedding2 = StringToNumber(Measure.WeightPerVolume, txtBeddingConversion.Text);
                }
                else if (rbBedding3.Checked)
                {
                    mConversionBedding3 = StringToNumber(Measure.WeightPerVolume, txtBeddingConversion.Text);
                }
                else
                {
                    mConversionBedding4 = StringToNumber(Measure.WeightPerVolume, txtBeddingConversion.Text);
                }

                UpdateResults();

                txtBeddingConversion.Modified = false;
            }
        }

        /// <summary>
        /// The handler runs both for the button losing the check and the one gaining it; either way
        /// it redisplays the level checked now and its results.
        /// </summary>
        private void rbBedding_CheckedChanged(object sender, EventArgs e)
        {
            UpdateBeddingControls();

            UpdateResults();
        }

        /// <summary>
        /// Routes reads and writes to the volume resource UID of the checked bedding level, with
        /// level 4 as the fallback when none of the first three is checked.
        /// </summary>
        private System.Guid BeddingVolumeResourceUID
        {
            get
            {
                if (rbBedding1.Checked)
                {
                    return mBedding1VolumeResourceUID;
                }
                else if (rbBedding2.Checked)
                {
                    return mBedding2VolumeResourceUID;
                }
                else if (rbBedding3.Checked)
                {
                    return mBedding3VolumeResourceUID;
                }
                return mBedding4VolumeResourceUID;
            }
            set
            {
                if (rbBedding1.Checked)
                {
                    mBedding1VolumeResourceUID = value;
                }
                else if (rbBedding2.Checked)
                {
                    mBedding2VolumeResourceUID = value;
                }
                else if (rbBedding3.Checked)
                {
                    mBedding3VolumeResourceUID = value;
                }
                else
                {
                    mBedding4VolumeResourceUID = value;
                }
            }
        }

        /// <summary>
        /// Same routing as BeddingVolumeResourceUID, for the weight resources.
        /// </summary>
        private System.Guid BeddingWeightResourceUID
        {
            get
            {
                if (rbBedding1.Checked)
                {
                    return mBedding1WeightResourceUID;
                }
                else if (rbBedding2.Checked)
                {
                    return mBedding2WeightResourceUID;
                }
                else if (rbBedding3.Checked)
                {
                    return mBedding3WeightResourceUID;
                }
                return mBedding4WeightResourceUID;
            }
            set
            {
                if (rbBedding1.Checked)
                {
                    mBedding1WeightResourceUID = value;
                }
                else if (rbBedding2.Checked)
                {
                    mBedding2WeightResourceUID = value;
                }
                else if (rbBedding3.Checked)
                {
                    mBedding3WeightResourceUID = value;
                }
                else
                {
                    mBedding4WeightResourceUID = value;
                }
            }
        }

        /// <summary>
        /// Swell is a fraction read straight from the text by UpdateResults, so only a recompute is
        /// needed.
        /// </summary>
        private void txtSwellFactor_Validating(object sender, System.EventArgs e)
        {
            if (txtSwellFactor.Modified)
            {
                UpdateResults();

                txtSwellFactor.Modified = false;
            }
        }

        /// <summary>
        /// Checking the neat-line box clears the with-swell box; unchecking it leaves the other box
        /// as it is.
        /// </summary>
        private void cbPopulateCostItemQuantity_CheckStateChanged(object sender, EventArgs e)
        {
            if (cbPopulateCostItemQuantity.Checked)
            {
                cbPopulateExcavatedCostItemQuantity.Checked = false;
            }
        }

        /// <summary>
        /// Mirror of the handler above; the change it makes runs that handler too, but clearing a
        /// box does nothing there.
        /// </summary>
        private void cbPopulateExcavatedCostItemQuantity_CheckStateChanged(object sender, EventArgs e)
        {
            if (cbPopulateExcavatedCostItemQuantity.Checked)
            {
                cbPopulateCostItemQuantity.Checked = false;
            }
        }

    }
}

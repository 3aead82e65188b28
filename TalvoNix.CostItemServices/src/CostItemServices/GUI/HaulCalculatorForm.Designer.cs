namespace TalvoNix.UserInterface {
	partial class HaulCalculatorForm {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.lblAveragePayload = new System.Windows.Forms.Label();
			this.lblAveragePayloadTotal = new System.Windows.Forms.Label();
			this.lblAveragePayloadUM = new System.Windows.Forms.Label();
			this.lblConcurrentHaulers = new System.Windows.Forms.Label();
			this.lblConcurrentHaulers1 = new System.Windows.Forms.Label();
			this.lblConcurrentHaulers2 = new System.Windows.Forms.Label();
			this.lblConcurrentHaulers3 = new System.Windows.Forms.Label();
			this.lblCycleTimeFull = new System.Windows.Forms.Label();
			this.lblDumpTimeTotal = new System.Windows.Forms.Label();
			this.lblHaulDistance = new System.Windows.Forms.Label();
			this.lblHaulDistanceTotal = new System.Windows.Forms.Label();
			this.lblHaulerHours1 = new System.Windows.Forms.Label();
			this.lblHaulerHours2 = new System.Windows.Forms.Label();
			this.lblHaulerHours3 = new System.Windows.Forms.Label();
			this.lblHaulerHoursTotal = new System.Windows.Forms.Label();
			this.lblHoursPerShift1 = new System.Windows.Forms.Label();
			this.lblHoursPerShift2 = new System.Windows.Forms.Label();
			this.lblHoursPerShift3 = new System.Windows.Forms.Label();
			this.lblHoursPerShiftTotal = new System.Windows.Forms.Label();
			this.lblLoadTimeTotal = new System.Windows.Forms.Label();
			this.lblQuantity = new System.Windows.Forms.Label();
			this.lblQuantityTotal = new System.Windows.Forms.Label();
			this.lblQuantityUM = new System.Windows.Forms.Label();
			this.lblTotalDuration1 = new System.Windows.Forms.Label();
			this.lblTotalDuration2 = new System.Windows.Forms.Label();
			this.lblTotalDuration3 = new System.Windows.Forms.Label();
			this.lblTotalLoadsTotal = new System.Windows.Forms.Label();
			this.lblTravelSpeedEmpty = new System.Windows.Forms.Label();
			this.lblTravelSpeedEmptyTotal = new System.Windows.Forms.Label();
			this.lblTravelSpeedEmptyUM = new System.Windows.Forms.Label();
			this.lblTravelSpeedFull = new System.Windows.Forms.Label();
			this.lblTravelSpeedFullTotal = new System.Windows.Forms.Label();
			this.lblTravelSpeedFullUM = new System.Windows.Forms.Label();
			this.lblWorkEfficiencyTotal = new System.Windows.Forms.Label();
			this.lkupUM = new DevExpress.XtraEditors.LookUpEdit();
			this.rbDuration = new System.Windows.Forms.RadioButton();
			this.rbQuantity = new System.Windows.Forms.RadioButton();
			this.txtAveragePayload1 = new System.Windows.Forms.TextBox();
			this.txtAveragePayload2 = new System.Windows.Forms.TextBox();
			this.txtAveragePayload3 = new System.Windows.Forms.TextBox();
			this.txtConcurrentHaulersTotal = new System.Windows.Forms.TextBox();
			this.txtCycleTime1 = new System.Windows.Forms.TextBox();
			this.txtCycleTime2 = new System.Windows.Forms.TextBox();
			this.txtCycleTime3 = new System.Windows.Forms.TextBox();
			this.txtDumpTime1 = new System.Windows.Forms.TextBox();
			this.txtDumpTime2 = new System.Windows.Forms.TextBox();
			this.txtDumpTime3 = new System.Windows.Forms.TextBox();
			this.txtHaulDistance1 = new System.Windows.Forms.TextBox();
			this.txtHaulDistance2 = new System.Windows.Forms.TextBox();
			this.txtHaulDistance3 = new System.Windows.Forms.TextBox();
			this.txtLoadTime1 = new System.Windows.Forms.TextBox();
			this.txtLoadTime2 = new System.Windows.Forms.TextBox();
			this.txtLoadTime3 = new System.Windows.Forms.TextBox();
			this.txtQuantity1 = new System.Windows.Forms.TextBox();
			this.txtQuantity2 = new System.Windows.Forms.TextBox();
			this.txtQuantity3 = new System.Windows.Forms.TextBox();
			this.txtTotalDurationTotal = new System.Windows.Forms.TextBox();
			this.txtTotalLoads1 = new System.Windows.Forms.TextBox();
			this.txtTotalLoads2 = new System.Windows.Forms.TextBox();
			this.txtTotalLoads3 = new System.Windows.Forms.TextBox();
			this.txtTravelSpeedEmpty1 = new System.Windows.Forms.TextBox();
			this.txtTravelSpeedEmpty2 = new System.Windows.Forms.TextBox();
			this.txtTravelSpeedEmpty3 = new System.Windows.Forms.TextBox();
			this.txtTravelSpeedFull1 = new System.Windows.Forms.TextBox();
			this.txtTravelSpeedFull2 = new System.Windows.Forms.TextBox();
			this.txtTravelSpeedFull3 = new System.Windows.Forms.TextBox();
			this.txtWorkEfficiency1 = new System.Windows.Forms.TextBox();
			this.txtWorkEfficiency2 = new System.Windows.Forms.TextBox();
			this.txtWorkEfficiency3 = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// lblAveragePayload
			// 
			this.lblAveragePayload.Location = new System.Drawing.Point(12, 12);
			this.lblAveragePayload.Name = "lblAveragePayload";
			this.lblAveragePayload.AutoSize = true;
			this.lblAveragePayload.TabIndex = 0;
			this.lblAveragePayload.Text = "Average Payload";
			// 
			// lblAveragePayloadTotal
			// 
			this.lblAveragePayloadTotal.Location = new System.Drawing.Point(12, 38);
			this.lblAveragePayloadTotal.Name = "lblAveragePayloadTotal";
			this.lblAveragePayloadTotal.AutoSize = true;
			this.lblAveragePayloadTotal.TabIndex = 1;
			this.lblAveragePayloadTotal.Text = "Average Payload Total";
			// 
			// lblAveragePayloadUM
			// 
			this.lblAveragePayloadUM.Location = new System.Drawing.Point(12, 64);
			this.lblAveragePayloadUM.Name = "lblAveragePayloadUM";
			this.lblAveragePayloadUM.AutoSize = true;
			this.lblAveragePayloadUM.TabIndex = 2;
			this.lblAveragePayloadUM.Text = "Average Payload UM";
			// 
			// lblConcurrentHaulers
			// 
			this.lblConcurrentHaulers.Location = new System.Drawing.Point(12, 90);
			this.lblConcurrentHaulers.Name = "lblConcurrentHaulers";
			this.lblConcurrentHaulers.AutoSize = true;
			this.lblConcurrentHaulers.TabIndex = 3;
			this.lblConcurrentHaulers.Text = "Concurrent Haulers";
			// 
			// lblConcurrentHaulers1
			// 
			this.lblConcurrentHaulers1.Location = new System.Drawing.Point(12, 116);
			this.lblConcurrentHaulers1.Name = "lblConcurrentHaulers1";
			this.lblConcurrentHaulers1.AutoSize = true;
			this.lblConcurrentHaulers1.TabIndex = 4;
			this.lblConcurrentHaulers1.Text = "Concurrent Haulers1";
			// 
			// lblConcurrentHaulers2
			// 
			this.lblConcurrentHaulers2.Location = new System.Drawing.Point(12, 142);
			this.lblConcurrentHaulers2.Name = "lblConcurrentHaulers2";
			this.lblConcurrentHaulers2.AutoSize = true;
			this.lblConcurrentHaulers2.TabIndex = 5;
			this.lblConcurrentHaulers2.Text = "Concurrent Haulers2";
			// 
			// lblConcurrentHaulers3
			// 
			this.lblConcurrentHaulers3.Location = new System.Drawing.Point(12, 168);
			this.lblConcurrentHaulers3.Name = "lblConcurrentHaulers3";
			this.lblConcurrentHaulers3.AutoSize = true;
			this.lblConcurrentHaulers3.TabIndex = 6;
			this.lblConcurrentHaulers3.Text = "Concurrent Haulers3";
			// 
			// lblCycleTimeFull
			// 
			this.lblCycleTimeFull.Location = new System.Drawing.Point(12, 194);
			this.lblCycleTimeFull.Name = "lblCycleTimeFull";
			this.lblCycleTimeFull.AutoSize = true;
			this.lblCycleTimeFull.TabIndex = 7;
			this.lblCycleTimeFull.Text = "Cycle Time Full";
			// 
			// lblDumpTimeTotal
			// 
			this.lblDumpTimeTotal.Location = new System.Drawing.Point(12, 220);
			this.lblDumpTimeTotal.Name = "lblDumpTimeTotal";
			this.lblDumpTimeTotal.AutoSize = true;
			this.lblDumpTimeTotal.TabIndex = 8;
			this.lblDumpTimeTotal.Text = "Dump Time Total";
			// 
			// lblHaulDistance
			// 
			this.lblHaulDistance.Location = new System.Drawing.Point(12, 246);
			this.lblHaulDistance.Name = "lblHaulDistance";
			this.lblHaulDistance.AutoSize = true;
			this.lblHaulDistance.TabIndex = 9;
			this.lblHaulDistance.Text = "Haul Distance";
			// 
			// lblHaulDistanceTotal
			// 
			this.lblHaulDistanceTotal.Location = new System.Drawing.Point(12, 272);
			this.lblHaulDistanceTotal.Name = "lblHaulDistanceTotal";
			this.lblHaulDistanceTotal.AutoSize = true;
			this.lblHaulDistanceTotal.TabIndex = 10;
			this.lblHaulDistanceTotal.Text = "Haul Distance Total";
			// 
			// lblHaulerHours1
			// 
			this.lblHaulerHours1.Location = new System.Drawing.Point(12, 298);
			this.lblHaulerHours1.Name = "lblHaulerHours1";
			this.lblHaulerHours1.AutoSize = true;
			this.lblHaulerHours1.TabIndex = 11;
			this.lblHaulerHours1.Text = "Hauler Hours1";
			// 
			// lblHaulerHours2
			// 
			this.lblHaulerHours2.Location = new System.Drawing.Point(12, 324);
			this.lblHaulerHours2.Name = "lblHaulerHours2";
			this.lblHaulerHours2.AutoSize = true;
			this.lblHaulerHours2.TabIndex = 12;
			this.lblHaulerHours2.Text = "Hauler Hours2";
			// 
			// lblHaulerHours3
			// 
			this.lblHaulerHours3.Location = new System.Drawing.Point(12, 350);
			this.lblHaulerHours3.Name = "lblHaulerHours3";
			this.lblHaulerHours3.AutoSize = true;
			this.lblHaulerHours3.TabIndex = 13;
			this.lblHaulerHours3.Text = "Hauler Hours3";
			// 
			// lblHaulerHoursTotal
			// 
			this.lblHaulerHoursTotal.Location = new System.Drawing.Point(12, 376);
			this.lblHaulerHoursTotal.Name = "lblHaulerHoursTotal";
			this.lblHaulerHoursTotal.AutoSize = true;
			this.lblHaulerHoursTotal.TabIndex = 14;
			this.lblHaulerHoursTotal.Text = "Hauler Hours Total";
			// 
			// lblHoursPerShift1
			// 
			this.lblHoursPerShift1.Location = new System.Drawing.Point(12, 402);
			this.lblHoursPerShift1.Name = "lblHoursPerShift1";
			this.lblHoursPerShift1.AutoSize = true;
			this.lblHoursPerShift1.TabIndex = 15;
			this.lblHoursPerShift1.Text = "Hours Per Shift1";
			// 
			// lblHoursPerShift2
			// 
			this.lblHoursPerShift2.Location = new System.Drawing.Point(12, 428);
			this.lblHoursPerShift2.Name = "lblHoursPerShift2";
			this.lblHoursPerShift2.AutoSize = true;
			this.lblHoursPerShift2.TabIndex = 16;
			this.lblHoursPerShift2.Text = "Hours Per Shift2";
			// 
			// lblHoursPerShift3
			// 
			this.lblHoursPerShift3.Location = new System.Drawing.Point(12, 454);
			this.lblHoursPerShift3.Name = "lblHoursPerShift3";
			this.lblHoursPerShift3.AutoSize = true;
			this.lblHoursPerShift3.TabIndex = 17;
			this.lblHoursPerShift3.Text = "Hours Per Shift3";
			// 
			// lblHoursPerShiftTotal
			// 
			this.lblHoursPerShiftTotal.Location = new System.Drawing.Point(212, 12);
			this.lblHoursPerShiftTotal.Name = "lblHoursPerShiftTotal";
			this.lblHoursPerShiftTotal.AutoSize = true;
			this.lblHoursPerShiftTotal.TabIndex = 18;
			this.lblHoursPerShiftTotal.Text = "Hours Per Shift Total";
			// 
			// lblLoadTimeTotal
			// 
			this.lblLoadTimeTotal.Location = new System.Drawing.Point(212, 38);
			this.lblLoadTimeTotal.Name = "lblLoadTimeTotal";
			this.lblLoadTimeTotal.AutoSize = true;
			this.lblLoadTimeTotal.TabIndex = 19;
			this.lblLoadTimeTotal.Text = "Load Time Total";
			// 
			// lblQuantity
			// 
			this.lblQuantity.Location = new System.Drawing.Point(212, 64);
			this.lblQuantity.Name = "lblQuantity";
			this.lblQuantity.AutoSize = true;
			this.lblQuantity.TabIndex = 20;
			this.lblQuantity.Text = "Quantity";
			// 
			// lblQuantityTotal
			// 
			this.lblQuantityTotal.Location = new System.Drawing.Point(212, 90);
			this.lblQuantityTotal.Name = "lblQuantityTotal";
			this.lblQuantityTotal.AutoSize = true;
			this.lblQuantityTotal.TabIndex = 21;
			this.lblQuantityTotal.Text = "Quantity Total";
			// 
			// lblQuantityUM
			// 
			this.lblQuantityUM.Location = new System.Drawing.Point(212, 116);
			this.lblQuantityUM.Name = "lblQuantityUM";
			this.lblQuantityUM.AutoSize = true;
			this.lblQuantityUM.TabIndex = 22;
			this.lblQuantityUM.Text = "Quantity UM";
			// 
			// lblTotalDuration1
			// 
			this.lblTotalDuration1.Location = new System.Drawing.Point(212, 142);
			this.lblTotalDuration1.Name = "lblTotalDuration1";
			this.lblTotalDuration1.AutoSize = true;
			this.lblTotalDuration1.TabIndex = 23;
			this.lblTotalDuration1.Text = "Total Duration1";
			// 
			// lblTotalDuration2
			// 
			this.lblTotalDuration2.Location = new System.Drawing.Point(212, 168);
			this.lblTotalDuration2.Name = "lblTotalDuration2";
			this.lblTotalDuration2.AutoSize = true;
			this.lblTotalDuration2.TabIndex = 24;
			this.lblTotalDuration2.Text = "Total Duration2";
			// 
			// lblTotalDuration3
			// 
			this.lblTotalDuration3.Location = new System.Drawing.Point(212, 194);
			this.lblTotalDuration3.Name = "lblTotalDuration3";
			this.lblTotalDuration3.AutoSize = true;
			this.lblTotalDuration3.TabIndex = 25;
			this.lblTotalDuration3.Text = "Total Duration3";
			// 
			// lblTotalLoadsTotal
			// 
			this.lblTotalLoadsTotal.Location = new System.Drawing.Point(212, 220);
			this.lblTotalLoadsTotal.Name = "lblTotalLoadsTotal";
			this.lblTotalLoadsTotal.AutoSize = true;
			this.lblTotalLoadsTotal.TabIndex = 26;
			this.lblTotalLoadsTotal.Text = "Total Loads Total";
			// 
			// lblTravelSpeedEmpty
			// 
			this.lblTravelSpeedEmpty.Location = new System.Drawing.Point(212, 246);
			this.lblTravelSpeedEmpty.Name = "lblTravelSpeedEmpty";
			this.lblTravelSpeedEmpty.AutoSize = true;
			this.lblTravelSpeedEmpty.TabIndex = 27;
			this.lblTravelSpeedEmpty.Text = "Travel Speed Empty";
			// 
			// lblTravelSpeedEmptyTotal
			// 
			this.lblTravelSpeedEmptyTotal.Location = new System.Drawing.Point(212, 272);
			this.lblTravelSpeedEmptyTotal.Name = "lblTravelSpeedEmptyTotal";
			this.lblTravelSpeedEmptyTotal.AutoSize = true;
			this.lblTravelSpeedEmptyTotal.TabIndex = 28;
			this.lblTravelSpeedEmptyTotal.Text = "Travel Speed Empty Total";
			// 
			// lblTravelSpeedEmptyUM
			// 
			this.lblTravelSpeedEmptyUM.Location = new System.Drawing.Point(212, 298);
			this.lblTravelSpeedEmptyUM.Name = "lblTravelSpeedEmptyUM";
			this.lblTravelSpeedEmptyUM.AutoSize = true;
			this.lblTravelSpeedEmptyUM.TabIndex = 29;
			this.lblTravelSpeedEmptyUM.Text = "Travel Speed Empty UM";
			// 
			// lblTravelSpeedFull
			// 
			this.lblTravelSpeedFull.Location = new System.Drawing.Point(212, 324);
			this.lblTravelSpeedFull.Name = "lblTravelSpeedFull";
			this.lblTravelSpeedFull.AutoSize = true;
			this.lblTravelSpeedFull.TabIndex = 30;
			this.lblTravelSpeedFull.Text = "Travel Speed Full";
			// 
			// lblTravelSpeedFullTotal
			// 
			this.lblTravelSpeedFullTotal.Location = new System.Drawing.Point(212, 350);
			this.lblTravelSpeedFullTotal.Name = "lblTravelSpeedFullTotal";
			this.lblTravelSpeedFullTotal.AutoSize = true;
			this.lblTravelSpeedFullTotal.TabIndex = 31;
			this.lblTravelSpeedFullTotal.Text = "Travel Speed Full Total";
			// 
			// lblTravelSpeedFullUM
			// 
			this.lblTravelSpeedFullUM.Location = new System.Drawing.Point(212, 376);
			this.lblTravelSpeedFullUM.Name = "lblTravelSpeedFullUM";
			this.lblTravelSpeedFullUM.AutoSize = true;
			this.lblTravelSpeedFullUM.TabIndex = 32;
			this.lblTravelSpeedFullUM.Text = "Travel Speed Full UM";
			// 
			// lblWorkEfficiencyTotal
			// 
			this.lblWorkEfficiencyTotal.Location = new System.Drawing.Point(212, 402);
			this.lblWorkEfficiencyTotal.Name = "lblWorkEfficiencyTotal";
			this.lblWorkEfficiencyTotal.AutoSize = true;
			this.lblWorkEfficiencyTotal.TabIndex = 33;
			this.lblWorkEfficiencyTotal.Text = "Work Efficiency Total";
			// 
			// lkupUM
			// 
			this.lkupUM.Location = new System.Drawing.Point(212, 428);
			this.lkupUM.Name = "lkupUM";
			this.lkupUM.Size = new System.Drawing.Size(188, 20);
			this.lkupUM.TabIndex = 34;
			// 
			// rbDuration
			// 
			this.rbDuration.Location = new System.Drawing.Point(212, 454);
			this.rbDuration.Name = "rbDuration";
			this.rbDuration.Size = new System.Drawing.Size(188, 20);
			this.rbDuration.TabIndex = 35;
			this.rbDuration.Text = "Duration";
			// 
			// rbQuantity
			// 
			this.rbQuantity.Location = new System.Drawing.Point(412, 12);
			this.rbQuantity.Name = "rbQuantity";
			this.rbQuantity.Size = new System.Drawing.Size(188, 20);
			this.rbQuantity.TabIndex = 36;
			this.rbQuantity.Text = "Quantity";
			// 
			// txtAveragePayload1
			// 
			this.txtAveragePayload1.Location = new System.Drawing.Point(412, 38);
			this.txtAveragePayload1.Name = "txtAveragePayload1";
			this.txtAveragePayload1.Size = new System.Drawing.Size(188, 20);
			this.txtAveragePayload1.TabIndex = 37;
			// 
			// txtAveragePayload2
			// 
			this.txtAveragePayload2.Location = new System.Drawing.Point(412, 64);
			this.txtAveragePayload2.Name = "txtAveragePayload2";
			this.txtAveragePayload2.Size = new System.Drawing.Size(188, 20);
			this.txtAveragePayload2.TabIndex = 38;
			// 
			// txtAveragePayload3
			// 
			this.txtAveragePayload3.Location = new System.Drawing.Point(412, 90);
			this.txtAveragePayload3.Name = "txtAveragePayload3";
			this.txtAveragePayload3.Size = new System.Drawing.Size(188, 20);
			this.txtAveragePayload3.TabIndex = 39;
			// 
			// txtConcurrentHaulersTotal
			// 
			this.txtConcurrentHaulersTotal.Location = new System.Drawing.Point(412, 116);
			this.txtConcurrentHaulersTotal.Name = "txtConcurrentHaulersTotal";
			this.txtConcurrentHaulersTotal.Size = new System.Drawing.Size(188, 20);
			this.txtConcurrentHaulersTotal.TabIndex = 40;
			// 
			// txtCycleTime1
			// 
			this.txtCycleTime1.Location = new System.Drawing.Point(412, 142);
			this.txtCycleTime1.Name = "txtCycleTime1";
			this.txtCycleTime1.Size = new System.Drawing.Size(188, 20);
			this.txtCycleTime1.TabIndex = 41;
			// 
			// txtCycleTime2
			// 
			this.txtCycleTime2.Location = new System.Drawing.Point(412, 168);
			this.txtCycleTime2.Name = "txtCycleTime2";
			this.txtCycleTime2.Size = new System.Drawing.Size(188, 20);
			this.txtCycleTime2.TabIndex = 42;
			// 
			// txtCycleTime3
			// 
			this.txtCycleTime3.Location = new System.Drawing.Point(412, 194);
			this.txtCycleTime3.Name = "txtCycleTime3";
			this.txtCycleTime3.Size = new System.Drawing.Size(188, 20);
			this.txtCycleTime3.TabIndex = 43;
			// 
			// txtDumpTime1
			// 
			this.txtDumpTime1.Location = new System.Drawing.Point(412, 220);
			this.txtDumpTime1.Name = "txtDumpTime1";
			this.txtDumpTime1.Size = new System.Drawing.Size(188, 20);
			this.txtDumpTime1.TabIndex = 44;
			// 
			// txtDumpTime2
			// 
			this.txtDumpTime2.Location = new System.Drawing.Point(412, 246);
			this.txtDumpTime2.Name = "txtDumpTime2";
			this.txtDumpTime2.Size = new System.Drawing.Size(188, 20);
			this.txtDumpTime2.TabIndex = 45;
			// 
			// txtDumpTime3
			// 
			this.txtDumpTime3.Location = new System.Drawing.Point(412, 272);
			this.txtDumpTime3.Name = "txtDumpTime3";
			this.txtDumpTime3.Size = new System.Drawing.Size(188, 20);
			this.txtDumpTime3.TabIndex = 46;
			// 
			// txtHaulDistance1
			// 
			this.txtHaulDistance1.Location = new System.Drawing.Point(412, 298);
			this.txtHaulDistance1.Name = "txtHaulDistance1";
			this.txtHaulDistance1.Size = new System.Drawing.Size(188, 20);
			this.txtHaulDistance1.TabIndex = 47;
			// 
			// txtHaulDistance2
			// 
			this.txtHaulDistance2.Location = new System.Drawing.Point(412, 324);
			this.txtHaulDistance2.Name = "txtHaulDistance2";
			this.txtHaulDistance2.Size = new System.Drawing.Size(188, 20);
			this.txtHaulDistance2.TabIndex = 48;
			// 
			// txtHaulDistance3
			// 
			this.txtHaulDistance3.Location = new System.Drawing.Point(412, 350);
			this.txtHaulDistance3.Name = "txtHaulDistance3";
			this.txtHaulDistance3.Size = new System.Drawing.Size(188, 20);
			this.txtHaulDistance3.TabIndex = 49;
			// 
			// txtLoadTime1
			// 
			this.txtLoadTime1.Location = new System.Drawing.Point(412, 376);
			this.txtLoadTime1.Name = "txtLoadTime1";
			this.txtLoadTime1.Size = new System.Drawing.Size(188, 20);
			this.txtLoadTime1.TabIndex = 50;
			// 
			// txtLoadTime2
			// 
			this.txtLoadTime2.Location = new System.Drawing.Point(412, 402);
			this.txtLoadTime2.Name = "txtLoadTime2";
			this.txtLoadTime2.Size = new System.Drawing.Size(188, 20);
			this.txtLoadTime2.TabIndex = 51;
			// 
			// txtLoadTime3
			// 
			this.txtLoadTime3.Location = new System.Drawing.Point(412, 428);
			this.txtLoadTime3.Name = "txtLoadTime3";
			this.txtLoadTime3.Size = new System.Drawing.Size(188, 20);
			this.txtLoadTime3.TabIndex = 52;
			// 
			// txtQuantity1
			// 
			this.txtQuantity1.Location = new System.Drawing.Point(412, 454);
			this.txtQuantity1.Name = "txtQuantity1";
			this.txtQuantity1.Size = new System.Drawing.Size(188, 20);
			this.txtQuantity1.TabIndex = 53;
			// 
			// txtQuantity2
			// 
			this.txtQuantity2.Location = new System.Drawing.Point(612, 12);
			this.txtQuantity2.Name = "txtQuantity2";
			this.txtQuantity2.Size = new System.Drawing.Size(188, 20);
			this.txtQuantity2.TabIndex = 54;
			// 
			// txtQuantity3
			// 
			this.txtQuantity3.Location = new System.Drawing.Point(612, 38);
			this.txtQuantity3.Name = "txtQuantity3";
			this.txtQuantity3.Size = new System.Drawing.Size(188, 20);
			this.txtQuantity3.TabIndex = 55;
			// 
			// txtTotalDurationTotal
			// 
			this.txtTotalDurationTotal.Location = new System.Drawing.Point(612, 64);
			this.txtTotalDurationTotal.Name = "txtTotalDurationTotal";
			this.txtTotalDurationTotal.Size = new System.Drawing.Size(188, 20);
			this.txtTotalDurationTotal.TabIndex = 56;
			// 
			// txtTotalLoads1
			// 
			this.txtTotalLoads1.Location = new System.Drawing.Point(612, 90);
			this.txtTotalLoads1.Name = "txtTotalLoads1";
			this.txtTotalLoads1.Size = new System.Drawing.Size(188, 20);
			this.txtTotalLoads1.TabIndex = 57;
			// 
			// txtTotalLoads2
			// 
			this.txtTotalLoads2.Location = new System.Drawing.Point(612, 116);
			this.txtTotalLoads2.Name = "txtTotalLoads2";
			this.txtTotalLoads2.Size = new System.Drawing.Size(188, 20);
			this.txtTotalLoads2.TabIndex = 58;
			// 
			// txtTotalLoads3
			// 
			this.txtTotalLoads3.Location = new System.Drawing.Point(612, 142);
			this.txtTotalLoads3.Name = "txtTotalLoads3";
			this.txtTotalLoads3.Size = new System.Drawing.Size(188, 20);
			this.txtTotalLoads3.TabIndex = 59;
			// 
			// txtTravelSpeedEmpty1
			// 
			this.txtTravelSpeedEmpty1.Location = new System.Drawing.Point(612, 168);
			this.txtTravelSpeedEmpty1.Name = "txtTravelSpeedEmpty1";
			this.txtTravelSpeedEmpty1.Size = new System.Drawing.Size(188, 20);
			this.txtTravelSpeedEmpty1.TabIndex = 60;
			// 
			// txtTravelSpeedEmpty2
			// 
			this.txtTravelSpeedEmpty2.Location = new System.Drawing.Point(612, 194);
			this.txtTravelSpeedEmpty2.Name = "txtTravelSpeedEmpty2";
			this.txtTravelSpeedEmpty2.Size = new System.Drawing.Size(188, 20);
			this.txtTravelSpeedEmpty2.TabIndex = 61;
			// 
			// txtTravelSpeedEmpty3
			// 
			this.txtTravelSpeedEmpty3.Location = new System.Drawing.Point(612, 220);
			this.txtTravelSpeedEmpty3.Name = "txtTravelSpeedEmpty3";
			this.txtTravelSpeedEmpty3.Size = new System.Drawing.Size(188, 20);
			this.txtTravelSpeedEmpty3.TabIndex = 62;
			// 
			// txtTravelSpeedFull1
			// 
			this.txtTravelSpeedFull1.Location = new System.Drawing.Point(612, 246);
			this.txtTravelSpeedFull1.Name = "txtTravelSpeedFull1";
			this.txtTravelSpeedFull1.Size = new System.Drawing.Size(188, 20);
			this.txtTravelSpeedFull1.TabIndex = 63;
			// 
			// txtTravelSpeedFull2
			// 
			this.txtTravelSpeedFull2.Location = new System.Drawing.Point(612, 272);
			this.txtTravelSpeedFull2.Name = "txtTravelSpeedFull2";
			this.txtTravelSpeedFull2.Size = new System.Drawing.Size(188, 20);
			this.txtTravelSpeedFull2.TabIndex = 64;
			// 
			// txtTravelSpeedFull3
			// 
			this.txtTravelSpeedFull3.Location = new System.Drawing.Point(612, 298);
			this.txtTravelSpeedFull3.Name = "txtTravelSpeedFull3";
			this.txtTravelSpeedFull3.Size = new System.Drawing.Size(188, 20);
			this.txtTravelSpeedFull3.TabIndex = 65;
			// 
			// txtWorkEfficiency1
			// 
			this.txtWorkEfficiency1.Location = new System.Drawing.Point(612, 324);
			this.txtWorkEfficiency1.Name = "txtWorkEfficiency1";
			this.txtWorkEfficiency1.Size = new System.Drawing.Size(188, 20);
			this.txtWorkEfficiency1.TabIndex = 66;
			// 
			// txtWorkEfficiency2
			// 
			this.txtWorkEfficiency2.Location = new System.Drawing.Point(612, 350);
			this.txtWorkEfficiency2.Name = "txtWorkEfficiency2";
			this.txtWorkEfficiency2.Size = new System.Drawing.Size(188, 20);
			this.txtWorkEfficiency2.TabIndex = 67;
			// 
			// txtWorkEfficiency3
			// 
			this.txtWorkEfficiency3.Location = new System.Drawing.Point(612, 376);
			this.txtWorkEfficiency3.Name = "txtWorkEfficiency3";
			this.txtWorkEfficiency3.Size = new System.Drawing.Size(188, 20);
			this.txtWorkEfficiency3.TabIndex = 68;
			// 
			// HaulCalculatorForm
			// 
			this.ClientSize = new System.Drawing.Size(812, 492);
			this.Controls.Add(this.lblAveragePayload);
			this.Controls.Add(this.lblAveragePayloadTotal);
			this.Controls.Add(this.lblAveragePayloadUM);
			this.Controls.Add(this.lblConcurrentHaulers);
			this.Controls.Add(this.lblConcurrentHaulers1);
			this.Controls.Add(this.lblConcurrentHaulers2);
			this.Controls.Add(this.lblConcurrentHaulers3);
			this.Controls.Add(this.lblCycleTimeFull);
			this.Controls.Add(this.lblDumpTimeTotal);
			this.Controls.Add(this.lblHaulDistance);
			this.Controls.Add(this.lblHaulDistanceTotal);
			this.Controls.Add(this.lblHaulerHours1);
			this.Controls.Add(this.lblHaulerHours2);
			this.Controls.Add(this.lblHaulerHours3);
			this.Controls.Add(this.lblHaulerHoursTotal);
			this.Controls.Add(this.lblHoursPerShift1);
			this.Controls.Add(this.lblHoursPerShift2);
			this.Controls.Add(this.lblHoursPerShift3);
			this.Controls.Add(this.lblHoursPerShiftTotal);
			this.Controls.Add(this.lblLoadTimeTotal);
			this.Controls.Add(this.lblQuantity);
			this.Controls.Add(this.lblQuantityTotal);
			this.Controls.Add(this.lblQuantityUM);
			this.Controls.Add(this.lblTotalDuration1);
			this.Controls.Add(this.lblTotalDuration2);
			this.Controls.Add(this.lblTotalDuration3);
			this.Controls.Add(this.lblTotalLoadsTotal);
			this.Controls.Add(this.lblTravelSpeedEmpty);
			this.Controls.Add(this.lblTravelSpeedEmptyTotal);
			this.Controls.Add(this.lblTravelSpeedEmptyUM);
			this.Controls.Add(this.lblTravelSpeedFull);
			this.Controls.Add(this.lblTravelSpeedFullTotal);
			this.Controls.Add(this.lblTravelSpeedFullUM);
			this.Controls.Add(this.lblWorkEfficiencyTotal);
			this.Controls.Add(this.lkupUM);
			this.Controls.Add(this.rbDuration);
			this.Controls.Add(this.rbQuantity);
			this.Controls.Add(this.txtAveragePayload1);
			this.Controls.Add(this.txtAveragePayload2);
			this.Controls.Add(this.txtAveragePayload3);
			this.Controls.Add(this.txtConcurrentHaulersTotal);
			this.Controls.Add(this.txtCycleTime1);
			this.Controls.Add(this.txtCycleTime2);
			this.Controls.Add(this.txtCycleTime3);
			this.Controls.Add(this.txtDumpTime1);
			this.Controls.Add(this.txtDumpTime2);
			this.Controls.Add(this.txtDumpTime3);
			this.Controls.Add(this.txtHaulDistance1);
			this.Controls.Add(this.txtHaulDistance2);
			this.Controls.Add(this.txtHaulDistance3);
			this.Controls.Add(this.txtLoadTime1);
			this.Controls.Add(this.txtLoadTime2);
			this.Controls.Add(this.txtLoadTime3);
			this.Controls.Add(this.txtQuantity1);
			this.Controls.Add(this.txtQuantity2);
			this.Controls.Add(this.txtQuantity3);
			this.Controls.Add(this.txtTotalDurationTotal);
			this.Controls.Add(this.txtTotalLoads1);
			this.Controls.Add(this.txtTotalLoads2);
			this.Controls.Add(this.txtTotalLoads3);
			this.Controls.Add(this.txtTravelSpeedEmpty1);
			this.Controls.Add(this.txtTravelSpeedEmpty2);
			this.Controls.Add(this.txtTravelSpeedEmpty3);
			this.Controls.Add(this.txtTravelSpeedFull1);
			this.Controls.Add(this.txtTravelSpeedFull2);
			this.Controls.Add(this.txtTravelSpeedFull3);
			this.Controls.Add(this.txtWorkEfficiency1);
			this.Controls.Add(this.txtWorkEfficiency2);
			this.Controls.Add(this.txtWorkEfficiency3);
			this.Name = "HaulCalculatorForm";
			this.Text = "Haul calculator";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Label lblAveragePayload;
		protected System.Windows.Forms.Label lblAveragePayloadTotal;
		protected System.Windows.Forms.Label lblAveragePayloadUM;
		protected System.Windows.Forms.Label lblConcurrentHaulers;
		protected System.Windows.Forms.Label lblConcurrentHaulers1;
		protected System.Windows.Forms.Label lblConcurrentHaulers2;
		protected System.Windows.Forms.Label lblConcurrentHaulers3;
		protected System.Windows.Forms.Label lblCycleTimeFull;
		protected System.Windows.Forms.Label lblDumpTimeTotal;
		protected System.Windows.Forms.Label lblHaulDistance;
		protected System.Windows.Forms.Label lblHaulDistanceTotal;
		protected System.Windows.Forms.Label lblHaulerHours1;
		protected System.Windows.Forms.Label lblHaulerHours2;
		protected System.Windows.Forms.Label lblHaulerHours3;
		protected System.Windows.Forms.Label lblHaulerHoursTotal;
		protected System.Windows.Forms.Label lblHoursPerShift1;
		protected System.Windows.Forms.Label lblHoursPerShift2;
		protected System.Windows.Forms.Label lblHoursPerShift3;
		protected System.Windows.Forms.Label lblHoursPerShiftTotal;
		protected System.Windows.Forms.Label lblLoadTimeTotal;
		protected System.Windows.Forms.Label lblQuantity;
		protected System.Windows.Forms.Label lblQuantityTotal;
		protected System.Windows.Forms.Label lblQuantityUM;
		protected System.Windows.Forms.Label lblTotalDuration1;
		protected System.Windows.Forms.Label lblTotalDuration2;
		protected System.Windows.Forms.Label lblTotalDuration3;
		protected System.Windows.Forms.Label lblTotalLoadsTotal;
		protected System.Windows.Forms.Label lblTravelSpeedEmpty;
		protected System.Windows.Forms.Label lblTravelSpeedEmptyTotal;
		protected System.Windows.Forms.Label lblTravelSpeedEmptyUM;
		protected System.Windows.Forms.Label lblTravelSpeedFull;
		protected System.Windows.Forms.Label lblTravelSpeedFullTotal;
		protected System.Windows.Forms.Label lblTravelSpeedFullUM;
		protected System.Windows.Forms.Label lblWorkEfficiencyTotal;
		protected DevExpress.XtraEditors.LookUpEdit lkupUM;
		protected System.Windows.Forms.RadioButton rbDuration;
		protected System.Windows.Forms.RadioButton rbQuantity;
		protected System.Windows.Forms.TextBox txtAveragePayload1;
		protected System.Windows.Forms.TextBox txtAveragePayload2;
		protected System.Windows.Forms.TextBox txtAveragePayload3;
		protected System.Windows.Forms.TextBox txtConcurrentHaulersTotal;
		protected System.Windows.Forms.TextBox txtCycleTime1;
		protected System.Windows.Forms.TextBox txtCycleTime2;
		protected System.Windows.Forms.TextBox txtCycleTime3;
		protected System.Windows.Forms.TextBox txtDumpTime1;
		protected System.Windows.Forms.TextBox txtDumpTime2;
		protected System.Windows.Forms.TextBox txtDumpTime3;
		protected System.Windows.Forms.TextBox txtHaulDistance1;
		protected System.Windows.Forms.TextBox txtHaulDistance2;
		protected System.Windows.Forms.TextBox txtHaulDistance3;
		protected System.Windows.Forms.TextBox txtLoadTime1;
		protected System.Windows.Forms.TextBox txtLoadTime2;
		protected System.Windows.Forms.TextBox txtLoadTime3;
		protected System.Windows.Forms.TextBox txtQuantity1;
		protected System.Windows.Forms.TextBox txtQuantity2;
		protected System.Windows.Forms.TextBox txtQuantity3;
		protected System.Windows.Forms.TextBox txtTotalDurationTotal;
		protected System.Windows.Forms.TextBox txtTotalLoads1;
		protected System.Windows.Forms.TextBox txtTotalLoads2;
		protected System.Windows.Forms.TextBox txtTotalLoads3;
		protected System.Windows.Forms.TextBox txtTravelSpeedEmpty1;
		protected System.Windows.Forms.TextBox txtTravelSpeedEmpty2;
		protected System.Windows.Forms.TextBox txtTravelSpeedEmpty3;
		protected System.Windows.Forms.TextBox txtTravelSpeedFull1;
		protected System.Windows.Forms.TextBox txtTravelSpeedFull2;
		protected System.Windows.Forms.TextBox txtTravelSpeedFull3;
		protected System.Windows.Forms.TextBox txtWorkEfficiency1;
		protected System.Windows.Forms.TextBox txtWorkEfficiency2;
		protected System.Windows.Forms.TextBox txtWorkEfficiency3;
	}
}

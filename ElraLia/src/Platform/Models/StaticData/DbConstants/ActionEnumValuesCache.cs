/*
 * Defines a fixed catalogue of named action numbers, each held as a long. The constructor writes
 * every name and its number once, in one dictionary literal. It passes that dictionary to the
 * inherited Hydrate method, with two selectors that read each entry's key as the name and its
 * value as the number. The public EnumValue<long> properties that follow are named like the
 * dictionary keys, in the same order, and carry no numbers of their own. The dictionary is the
 * only place in this class where a number is written beside a name.
 */
using ElraLia.Platform.Models.Enums;
using System.Collections.Generic;

namespace ElraLia.Platform.Models.StaticData.DbConstants
{
    /// <summary>
    /// Deriving from EnumValuesObject&lt;long&gt; fixes the number type at long. The int literals
    /// in the table widen to long implicitly, so a value above the int range would need an L
    /// suffix.
    /// </summary>
    public class ActionEnumValuesCache : EnumValuesObject<long>
    {
        /// <summary>
        /// All setup happens in this constructor, and it takes no arguments, so every instance is
        /// filled from the same literal table. The table is a collection initializer, so each pair
        /// goes through Dictionary.Add. Writing the same name twice therefore throws an
        /// ArgumentException while the dictionary is being built, before Hydrate is called. The
        /// dictionary does not check values, so two names given the same number would both be
        /// accepted here.
        /// </summary>
        public ActionEnumValuesCache()
        {
            // Keys use the dictionary's default string comparer, which is ordinal and
            // case-sensitive, so a name must match exactly. For example, "viewOrganization" would
            // be a separate key from "ViewOrganization". Entries are grouped by subject, not
            // sorted by number. ActivateClosedProject (226) sits between ViewClosedProject (110)
            // and EditProject (111), and EditOrganization (103) comes after CloseProject (120).
            // Dictionary enumeration order is not a documented guarantee, so an entry's position
            // means nothing; only the number written beside the name counts. The two trailing
            // lambdas act on each entry: for the first pair, items.Key gives "ViewOrganization"
            // and items.Value gives 6.
            Hydrate(new Dictionary<string, long>
            {
                {
                    "ViewOrganization", 6
                },
                {
                    "AddOrganization", 7
                },
                {
                    "EditUser", 15
                },
                {
                    "EnableUser", 16
                },
                {
                    "ViewUser", 17
                },
                {
                    "AssignAndUnassignRoleUser", 19
                },
                {
                    "DisableUser", 20
                },
                {
                    "EditProfile", 25
                },
                {
                    "ViewRole", 26
                },
                {
                    "AddRole", 27
                },
                {
                    "EditRole", 28
                },
                {
                    "ViewProject", 107
                },
                {
                    "ViewNewProject", 108
                },
                {
                    "AddProject", 109
                },
                {
                    "ViewClosedProject", 110
                },
                {
                    "ActivateClosedProject", 226
                },
                {
                    "EditProject", 111
                },
                {
                    "DeleteProject", 112
                },
                {
                    "AssignAndUnassignMemberProject", 113
                },
                {
                    "AssignAndUnassignEmployeeProject", 114
                },
                {
                    "AssignAndUnassignEquipmentProject", 115
                },
                {
                    "AssignAndUnassignMaterialProject", 117
                },
                {
                    "ActivateProject", 118
                },
                {
                    "DeactivateProject", 119
                },
                {
                    "CloseProject", 120
                },
                {
                    "EditOrganization", 103
                },
                {
                    "DeleteOrganization", 104
                },
                {
                    "DeleteRole", 105
                },
                {
                    "CopyRole", 106
                },
                {
                    "ViewAccountCode", 136
                },
                {
                    "AddAccountCode", 137
                },
                {
                    "EditAccountCode", 138
                },
                {
                    "DeleteAccountCode", 139
                },
                {
                    "ViewPlatformIntegrationSetting", 229
                },
                {
                    "EditPlatformIntegrationSetting", 230
                },
                {
                    "ViewPlatformProjectInformationSetting", 326
                },
                {
                    "EditPlatformProjectInformationSetting", 327
                },
                {
                    "ViewPlatformConfigureTagListValuesSetting", 396
                },
                {
                    "EditPlatformConfigureTagListValuesSetting", 397
                },
                {
                    "ViewControlNotificationsSetting", 398
                },
                {
                    "EditControlNotificationsSetting", 399
                },
                {
                    "ViewControlFiscalCalendarSetting", 400
                },
                {
                    "EditControlFiscalCalendarSetting", 401
                },
                {
                    "ViewControlProjectJobHeaderSetting", 402
                },
                {
                    "EditControlProjectJobHeaderSetting", 403
                },
                {
                    "ViewControlJobTrackingSetting", 404
                },
                {
                    "EditControlJobTrackingSetting", 405
                },
                {
                    "ViewInspectCustomInspectionsSetting", 406
                },
                {
                    "EditInspectCustomInspectionsSetting", 407
                },
                {
                    "ViewPlanProgressDailyPlanningSetting", 408
                },
                {
                    "EditPlanProgressDailyPlanningSetting", 409
                },
                {
                    "ViewInspectEquipmentInspectionsSetting", 410
                },
                {
                    "EditInspectEquipmentInspectionsSetting", 411
                },
                {
                    "ViewInspectInspectionReviewSetting", 412
                },
                {
                    "EditInspectInspectionReviewSetting", 413
                },
                {
                    "ViewPlanProgressWorkPlanningNotificationsSetting", 414
                },
                {
                    "EditPlanProgressWorkPlanningNotificationsSetting", 415
                },
                {
                    "ViewPlatformConfigureHDTagListValuesSetting", 416
                },
                {
                    "EditPlatformConfigureHDTagListValuesSetting", 417
                },
                {
                    "ViewEmployee", 76
                },
                {
                    "AddEmployee", 77
                },
                {
                    "EditEmployee", 78
                },
                {
                    "DeleteEmployee", 79
                },
                {
                    "EditPINEmployee", 227
                },
                {
                    "AddCertificationEmployee", 228
                },
                {
                    "ViewOwnedEquipment", 80
                },
                {
                    "EditOwnedEquipment", 81
                },
                {
                    "DeleteOwnedEquipment", 82
                },
                {
                    "AssignAndUnassignQualificationOwnedEquipment", 83
                },
                {
                    "AssignAndUnassignAttachmentOwnedEquipment", 84
                },
                {
                    "ViewRentedEquipment", 85
                },
                {
                    "AddRentedEquipment", 86
                },
                {
                    "EditRentedEquipment", 87
                },
                {
                    "DeleteRentedEquipment", 88
                },
                {
                    "AssignAndUnassignQualificationRentedEquipment", 89
                },
                {
                    "AssignAndUnassignAttachmentRentedEquipment", 90
                },
                {
                    "ViewAttachment", 91
                },
                {
                    "AddAttachment", 92
                },
                {
                    "EditAttachment", 93
                },
                {
                    "DeleteAttachment", 94
                },
                {
                    "ViewQualification", 95
                },
                {
                    "AddQualification", 96
                },
                {
                    "EditQualification", 97
                },
                {
                    "DeleteQualification", 98
                },
                {
                    "ViewDataBlock", 99
                },
                {
                    "AddDataBlock", 100
                },
                {
                    "EditDataBlock", 101
                },
                {
                    "DeleteDataBlock", 102
                },
                {
                    "ViewUnitOfMeasure", 126
                },
                {
                    "AddUnitOfMeasure", 127
                },
                {
                    "EditUnitOfMeasure", 128
                },
                {
                    "DeleteUnitOfMeasure", 129
                },
                {
                    "CopyUnitOfMeasure", 130
                },
                {
                    "ViewCurrency", 131
                },
                {
                    "AddCurrency", 132
                },
                {
                    "EditCurrency", 133
                },
                {
                    "DeleteCurrency", 134
                },
                {
                    "ViewCostCategory", 141
                },
                {
                    "AddCostCategory", 142
                },
                {
                    "EditCostCategory", 143
                },
                {
                    "DeleteCostCategory", 144
                },
                {
                    "CopyCostCategory", 145
                },
                {
                    "ViewMaterial", 146
                },
                {
                    "AddMaterial", 147
                },
                {
                    "EditMaterial", 148
                },
                {
                    "DeleteMaterial", 149
                },
                {
                    "ViewTool", 150
                },
                {
                    "AddTool", 151
                },
                {
                    "EditTool", 152
                },
                {
                    "DeleteTool", 153
                },
                {
                    "AddOwnedEquipment", 164
                },
                {
                    "ViewCorporateViewSet", 165
                },
                {
                    "AddCorporateViewSet", 166
                },
                {
                    "EditCorporateViewSet", 167
                },
                {
                    "DeleteCorporateViewSet", 168
                },
                {
                    "ShareCorporateViewSet", 169
                },
                {
                    "ViewPersonalViewSet", 170
                },
                {
                    "AddPersonalViewSet", 171
                },
                {
                    "EditPersonalViewSet", 172
                },
                {
                    "DeletePersonalViewSet", 173
                },
                {
                    "SharePersonalViewSet", 174
                },
                {
                    "ViewCustomDataBlock", 175
                },
                {
                    "AddCustomDataBlock", 176
                },
                {
                    "EditCustomDataBlock", 177
                },
                {
                    "ShareCustomDataBlock", 178
                },
                {
                    "DeleteCustomDataBlock", 179
                },
                {
                    "ViewTaskDataBlock", 180
                },
                {
                    "EditTaskDataBlock", 181
                },
                {
                    "AddCostItem", 182
                },
                {
                    "EditCostItem", 183
                },
                {
                    "DeleteCostItem", 184
                },
                {
                    "MoveCostItem", 185
                },
                {
                    "IndentOrOutdentCostItem", 186
                },
                {
                    "ViewOriginalBudget", 189
                },
                {
                    "ViewOriginalBudgetCostCategory", 190
                },
                {
                    "ViewCurrentBudgetDataBlock", 191
                },
                {
                    "ViewCurrentBudgetCostCategory", 192
                },
                {
                    "ViewCurrentEstimateDataBlock", 193
                },
                {
                    "EditCurrentEstimateDataBlock", 194
                },
                {
                    "ViewCurrentEstimateCostCategory", 195
                },
                {
                    "EditCurrentEstimateCostCategory", 196
                },
                {
                    "ViewChangeOrder", 197
                },
                {
                    "ViewAnyChangeOrder", 198
                },
                {
                    "ViewAnyDraftChangeOrder", 199
                },
                {
                    "EditAnyDraftChangeOrder", 200
                },
                {
                    "SubmitChangeOrder", 201
                },
                {
                    "ReviseChangeOrder", 202
                },
                {
                    "ApproveOrRejectChangeOrder", 203
                },
                {
                    "ViewMyChangeOrder", 204
                },
                {
                    "AddMyChangeOrder", 205
                },
                {
                    "EditMyChangeOrder", 206
                },
                {
                    "SubmitMyChangeOrder", 207
                },
                {
                    "DeleteMyChangeOrder", 208
                },
                {
                    "ViewActualsDataBlock", 209
                },
                {
                    "EditCurrentActuals", 210
                },
                {
                    "EditNonCurrentActuals", 211
                },
                {
                    "ViewActualsCostCategory", 212
                },
                {
                    "ViewForecast", 213
                },
                {
                    "EditForecast", 214
                },
                {
                    "ViewForecastCostCategory", 215
                },
                {
                    "EditForecastCostCategory", 216
                },
                {
                    "ViewForecastDelta", 217
                },
                {
                    "ViewLiveForecast", 218
                },
                {
                    "PushLiveForecast", 219
                },
                {
                    "EditLiveForecast", 220
                },
                {
                    "ViewPayItem", 221
                },
                {
                    "AddPayItem", 222
                },
                {
                    "EditPayItem", 223
                },
                {
                    "DeletePayItem", 224
                },
                {
                    "ViewIntegrations", 434
                },
                {
                    "PushCBSStructure", 435
                },
                {
                    "PushCBSStructureAndBudget", 436
                },
                {
                    "PushCBSStructureAndLiveForecast", 437
                },
                {
                    "PushCBSStructureAndActualQty", 438
                },
                {
                    "PushCBSStructureBudgetLiveForecastAndActualQty", 439
                },
                {
                    "ViewActualCostAndHours", 440
                },
                {
                    "ViewActualQty", 441
                },
                {
                    "ViewInfinyD", 225
                },
                {
                    "ViewProgressPayrollIndicator", 231
                },
                {
                    "ManageProgressPayrollIndicator", 232
                },
                {
                    "AddProgressPayrollIndicator", 233
                },
                {
                    "EditProgressPayrollIndicator", 234
                },
                {
                    "DeleteProgressPayrollIndicator", 235
                },
                {
                    "ViewProgressNoteTag", 236
                },
                {
                    "ManageProgressNoteTag", 237
                },
                {
                    "AddProgressNoteTag", 238
                },
                {
                    "EditProgressNoteTag", 239
                },
                {
                    "DeleteProgressNoteTag", 240
                },
                {
                    "ViewProgressPlanStatus", 241
                },
                {
                    "ManageProgressPlanStatus", 242
                },
                {
                    "AddProgressPlanStatus", 243
                },
                {
                    "EditProgressPlanStatus", 244
                },
                {
                    "DeleteProgressPlanStatus", 245
                },
                {
                    "ViewProgressEmployeeQuestionnairy", 246
                },
                {
                    "ManageProgressEmployeeQuestionnairy", 247
                },
                {
                    "AddProgressEmployeeQuestionnairy", 248
                },
                {
                    "EditProgressEmployeeQuestionnairy", 249
                },
                {
                    "DeleteProgressEmployeeQuestionnairy", 250
                },
                {
                    "ViewProgressShift", 251
                },
                {
                    "ManageProgressShift", 252
                },
                {
                    "AddProgressShift", 253
                },
                {
                    "EditProgressShift", 254
                },
                {
                    "DeleteProgressShift", 255
                },
                {
                    "ViewProgressEmployeeSignoutAuthority", 256
                },
                {
                    "ManageProgressEmployeeSignoutAuthority", 257
                },
                {
                    "AddProgressEmployeeSignoutAuthority", 258
                },
                {
                    "EditProgressEmployeeSignoutAuthority", 259
                },
                {
                    "DeleteProgressEmployeeSignoutAuthority", 260
                },
                {
                    "ViewProgressDollarDisplay", 261
                },
                {
                    "ManageProgressDollarDisplay", 262
                },
                {
                    "AddProgressDollarDisplay", 263
                },
                {
                    "EditProgressDollarDisplay", 264
                },
                {
                    "DeleteProgressDollarDisplay", 265
                },
                {
                    "ViewFuturePlanDisplay", 266
                },
                {
                    "ManageFuturePlanDisplay", 267
                },
                {
                    "AddFuturePlanDisplay", 268
                },
                {
                    "EditFuturePlanDisplay", 269
                },
                {
                    "DeleteFuturePlanDisplay", 270
                },
                {
                    "ViewProgressStraighttimeOrOvertimeOrDoubletime", 271
                },
                {
                    "ManageProgressStraighttimeOrOvertimeOrDoubletime", 272
                },
                {
                    "AddProgressStraighttimeOrOvertimeOrDoubletime", 273
                },
                {
                    "EditProgressStraighttimeOrOvertimeOrDoubletime", 274
                },
                {
                    "DeleteProgressStraighttimeOrOvertimeOrDoubletime", 275
                },
                {
                    "ViewProgressWeekStartDay", 276
                },
                {
                    "ManageProgressWeekStartDay", 277
                },
                {
                    "AddProgressWeekStartDay", 278
                },
                {
                    "EditProgressWeekStartDay", 279
                },
                {
                    "DeleteProgressWeekStartDay", 280
                },
                {
                    "ViewProgressDailyPlansAssignedToMe", 281
                },
                {
                    "AddProgressDailyPlansAssignedToMe", 282
                },
                {
                    "EditProgressDailyPlansAssignedToMe", 283
                },
                {
                    "DeleteProgressDailyPlansAssignedToMe", 284
                },
                {
                    "ApproveHoursProgressDailyPlansAssignedToMe", 285
                },
                {
                    "ApproveQuantityProgressDailyPlansAssignedToMe", 286
                },
                {
                    "ViewProgressDailyPlansAssignedToOther", 287
                },
                {
                    "AddProgressDailyPlansAssignedToOther", 288
                },
                {
                    "EditProgressDailyPlansAssignedToOther", 289
                },
                {
                    "DeleteProgressDailyPlansAssignedToOther", 290
                },
                {
                    "ApproveHoursProgressDailyPlansAssignedToOther", 291
                },
                {
                    "ApproveQuantityProgressDailyPlansAssignedToOther", 292
                },
                {
                    "ViewEquipmentQuestion", 293
                },
                {
                    "AddEquipmentQuestion", 294
                },
                {
                    "EditEquipmentQuestion", 295
                },
                {
                    "DeleteEquipmentQuestion", 296
                },
                {
                    "ViewCustomQuestion", 297
                },
                {
                    "AddCustomQuestion", 298
                },
                {
                    "EditCustomQuestion", 299
                },
                {
                    "DeleteCustomQuestion", 300
                },
                {
                    "ViewEquipmentInspection", 301
                },
                {
                    "AddEquipmentInspection", 302
                },
                {
                    "EditEquipmentInspection", 303
                },
                {
                    "DeleteEquipmentInspection", 304
                },
                {
                    "PublishEquipmentInspection", 305
                },
                {
                    "ViewCustomInspection", 306
                },
                {
                    "AddCustomInspection", 307
                },
                {
                    "EditCustomInspection", 308
                },
                {
                    "DeleteCustomInspection", 309
                },
                {
                    "PublishCustomInspection", 310
                },
                {
                    "ViewEquipmentInspectionType", 311
                },
                {
                    "ManageEquipmentInspectionType", 312
                },
                {
                    "AddEquipmentInspectionType", 313
                },
                {
                    "EditEquipmentInspectionType", 314
                },
                {
                    "DeleteEquipmentInspectionType", 315
                },
                {
                    "ViewCustomInspectionType", 316
                },
                {
                    "ManageCustomInspectionType", 317
                },
                {
                    "AddCustomInspectionType", 318
                },
                {
                    "EditCustomInspectionType", 319
                },
                {
                    "DeleteCustomInspectionType", 320
                },
                {
                    "ViewEquipmentInspectionResult", 321
                },
                {
                    "ViewCustomInspectionResult", 322
                },
                {
                    "PerformPerformEquipmentInspection", 323
                },
                {
                    "PerformPerformCustomInspection", 324
                },
                {
                    "SendCommunication", 325
                },
                {
                    "ViewPlanPayrollIndicator", 328
                },
                {
                    "ManagePlanPayrollIndicator", 329
                },
                {
                    "AddPlanPayrollIndicator", 330
                },
                {
                    "EditPlanPayrollIndicator", 331
                },
                {
                    "DeletePlanPayrollIndicator", 332
                },
                {
                    "ViewPlanNoteTag", 333
                },
                {
                    "ManagePlanNoteTag", 334
                },
                {
                    "AddPlanNoteTag", 335
                },
                {
                    "EditPlanNoteTag", 336
                },
                {
                    "DeletePlanNoteTag", 337
                },
                {
                    "ViewPlanPlanStatus", 338
                },
                {
                    "ManagePlanPlanStatus", 339
                },
                {
                    "AddPlanPlanStatus", 340
                },
                {
                    "EditPlanPlanStatus", 341
                },
                {
                    "DeletePlanPlanStatus", 342
                },
                {
                    "ViewPlanEmployeeQuestionnairy", 343
                },
                {
                    "ManagePlanEmployeeQuestionnairy", 344
                },
                {
                    "AddPlanEmployeeQuestionnairy", 345
                },
                {
                    "EditPlanEmployeeQuestionnairy", 346
                },
                {
                    "DeletePlanEmployeeQuestionnairy", 347
                },
                {
                    "ViewPlanShift", 348
                },
                {
                    "ManagePlanShift", 349
                },
                {
                    "AddPlanShift", 350
                },
                {
                    "EditPlanShift", 351
                },
                {
                    "DeletePlanShift", 352
                },
                {
                    "ViewPlanEmployeeSignoutAuthority", 353
                },
                {
                    "ManagePlanEmployeeSignoutAuthority", 354
                },
                {
                    "AddPlanEmployeeSignoutAuthority", 355
                },
                {
                    "EditPlanEmployeeSignoutAuthority", 356
                },
                {
                    "DeletePlanEmployeeSignoutAuthority", 357
                },
                {
                    "ViewPlanDollarDisplay", 358
                },
                {
                    "ManagePlanDollarDisplay", 359
                },
                {
                    "AddPlanDollarDisplay", 360
                },
                {
                    "EditPlanDollarDisplay", 361
                },
                {
                    "DeletePlanDollarDisplay", 362
                },
                {
                    "ViewPlanStraighttimeOrOvertimeOrDoubletime", 363
                },
                {
                    "ManagePlanStraighttimeOrOvertimeOrDoubletime", 364
                },
                {
                    "AddPlanStraighttimeOrOvertimeOrDoubletime", 365
                },
                {
                    "EditPlanStraighttimeOrOvertimeOrDoubletime", 366
                },
                {
                    "DeletePlanStraighttimeOrOvertimeOrDoubletime", 367
                },
                {
                    "ViewPlanWeekStartDay", 368
                },
                {
                    "ManagePlanWeekStartDay", 369
                },
                {
                    "AddPlanWeekStartDay", 370
                },
                {
                    "EditPlanWeekStartDay", 371
                },
                {
                    "DeletePlanWeekStartDay", 372
                },
                {
                    "ViewComponentsAndQuantities", 373
                },
                {
                    "AddComponentsAndQuantities", 374
                },
                {
                    "EditComponentsAndQuantities", 375
                },
                {
                    "DeleteComponentsAndQuantities", 376
                },
                {
                    "ViewWorkplansOrPackages", 377
                },
                {
                    "AddWorkplansOrPackages", 378
                },
                {
                    "EditWorkplansOrPackages", 379
                },
                {
                    "DeleteWorkplansOrPackagesAssignedToMe", 380
                },
                {
                    "DeleteWorkplansOrPackagesAssignedToOther", 381
                },
                {
                    "ApproveWorkplansOrPackages", 382
                },
                {
                    "RejectWorkplansOrPackages", 383
                },
                {
                    "ViewPlanDailyPlansAssignedToMe", 384
                },
                {
                    "AddPlanDailyPlansAssignedToMe", 385
                },
                {
                    "EditPlanDailyPlansAssignedToMe", 386
                },
                {
                    "DeletePlanDailyPlansAssignedToMe", 387
                },
                {
                    "ApproveHoursPlanDailyPlansAssignedToMe", 388
                },
                {
                    "ApproveQuantityPlanDailyPlansAssignedToMe", 389
                },
                {
                    "ViewPlanDailyPlansAssignedToOther", 390
                },
                {
                    "AddPlanDailyPlansAssignedToOther", 391
                },
                {
                    "EditPlanDailyPlansAssignedToOther", 392
                },
                {
                    "DeletePlanDailyPlansAssignedToOther", 393
                },
                {
                    "ApproveHoursPlanDailyPlansAssignedToOther", 394
                },
                {
                    "ApproveQuantityPlanDailyPlansAssignedToOther", 395
                },
                {
                    "ViewClaimingSchemes", 420
                },
                {
                    "AddClaimingSchemes", 421
                },
                {
                    "EditClaimingSchemes", 422
                },
                {
                    "DeleteClaimingSchemes", 433
                },
                {
                    "ViewReportsAndDashboard", 418
                },
                {
                    "ManageReportsAndDashboard", 419
                }
            },
                items => items.Key,
                items => items.Value);
        }

        /// <summary>
        /// Protected setters let code outside this class and its subclasses read these properties
        /// but not assign them. No property is assigned anywhere in this class's own code. The
        /// organization names are split across the table: ViewOrganization is 6 and AddOrganization
        /// 7, while EditOrganization and DeleteOrganization further down carry 103 and 104.
        /// </summary>
        public EnumValue<long> ViewOrganization { get; protected set; }
        public EnumValue<long> AddOrganization { get; protected set; }
        /// <summary>
        /// The user entries run EditUser 15, EnableUser 16, ViewUser 17, AssignAndUnassignRoleUser
        /// 19 and DisableUser 20. They skip 18, so the block is not a continuous range, and no
        /// number here can be computed from its neighbour.
        /// </summary>
        public EnumValue<long> EditUser { get; protected set; }
        public EnumValue<long> EnableUser { get; protected set; }
        public EnumValue<long> ViewUser { get; protected set; }
        public EnumValue<long> AssignAndUnassignRoleUser { get; protected set; }
        public EnumValue<long> DisableUser { get; protected set; }
        /// <summary>
        /// EditProfile stands alone at 25, between the user block ending at 20 and ViewRole at 26.
        /// </summary>
        public EnumValue<long> EditProfile { get; protected set; }
        /// <summary>
        /// The role names are split like the organization ones. ViewRole, AddRole and EditRole are
        /// 26, 27 and 28, but DeleteRole and CopyRole, declared further down, are 105 and 106.
        /// </summary>
        public EnumValue<long> ViewRole { get; protected set; }
        public EnumValue<long> AddRole { get; protected set; }
        public EnumValue<long> EditRole { get; protected set; }
        /// <summary>
        /// The project block runs in declaration order as 107, 108, 109, 110, then 226 for
        /// ActivateClosedProject, then 111 through 115, then 117 through 120. It skips 116, and the
        /// 226 entry breaks the otherwise rising sequence. A range check such as "107 to 120" would
        /// therefore miss ActivateClosedProject.
        /// </summary>
        public EnumValue<long> ViewProject { get; protected set; }
        public EnumValue<long> ViewNewProject { get; protected set; }
        public EnumValue<long> AddProject { get; protected set; }
        public EnumValue<long> ViewClosedProject { get; protected set; }
        /// <summary>
        /// ActivateClosedProject is 226. That places it numerically next to DeleteProject's far
        /// later neighbours, EditPINEmployee 227 and AddCertificationEmployee 228, not beside
        /// ViewClosedProject at 110.
        /// </summary>
        public EnumValue<long> ActivateClosedProject { get; protected set; }
        public EnumValue<long> EditProject { get; protected set; }
        public EnumValue<long> DeleteProject { get; protected set; }
        public EnumValue<long> AssignAndUnassignMemberProject { get; protected set; }
        public EnumValue<long> AssignAndUnassignEmployeeProject { get; protected set; }
        public EnumValue<long> AssignAndUnassignEquipmentProject { get; protected set; }
        /// <summary>
        /// AssignAndUnassignMaterialProject is 117, not 116. The equipment entry just above is 115,
        /// so the assign entries are not consecutive.
        /// </summary>
        public EnumValue<long> AssignAndUnassignMaterialProject { get; protected set; }
        public EnumValue<long> ActivateProject { get; protected set; }
        public EnumValue<long> DeactivateProject { get; protected set; }
        public EnumValue<long> CloseProject { get; protected set; }
        /// <summary>
        /// EditOrganization 103 and DeleteOrganization 104 are numbered just below DeleteRole 105
        /// and CopyRole 106. They are listed after the project block, whose numbers are higher, so
        /// declaration order and numeric order disagree here.
        /// </summary>
        public EnumValue<long> EditOrganization { get; protected set; }
        public EnumValue<long> DeleteOrganization { get; protected set; }
        public EnumValue<long> DeleteRole { get; protected set; }
        public EnumValue<long> CopyRole { get; protected set; }
        /// <summary>
        /// The account code entries are 136 through 139 in View, Add, Edit, Delete order. They are
        /// listed before the currency block, whose numbers 131 to 134 are lower.
        /// </summary>
        public EnumValue<long> ViewAccountCode { get; protected set; }
        public EnumValue<long> AddAccountCode { get; protected set; }
        public EnumValue<long> EditAccountCode { get; protected set; }
        public EnumValue<long> DeleteAccountCode { get; protected set; }
        /// <summary>
        /// The settings entries come in View/Edit pairs, where Edit is always one above View. The
        /// integration pair is 229 and 230, and the project information pair is 326 and 327. From
        /// the tag list pair onward, the numbers run without gaps from 396 to 417. In that run each
        /// View is even and its Edit is the next odd number; for example,
        /// ViewControlFiscalCalendarSetting is 400 and EditControlFiscalCalendarSetting 401.
        /// </summary>
        public EnumValue<long> ViewPlatformIntegrationSetting { get; protected set; }
        public EnumValue<long> EditPlatformIntegrationSetting { get; protected set; }
        public EnumValue<long> ViewPlatformProjectInformationSetting { get; protected set; }
        public EnumValue<long> EditPlatformProjectInformationSetting { get; protected set; }
        /// <summary>
        /// The first six pairs in the continuous run are tag list values 396/397, control
        /// notifications 398/399, fiscal calendar 400/401, project job header 402/403, job tracking
        /// 404/405 and custom inspections 406/407.
        /// </summary>
        public EnumValue<long> ViewPlatformConfigureTagListValuesSetting { get; protected set; }
        public EnumValue<long> EditPlatformConfigureTagListValuesSetting { get; protected set; }
        public EnumValue<long> ViewControlNotificationsSetting { get; protected set; }
        public EnumValue<long> EditControlNotificationsSetting { get; protected set; }
        public EnumValue<long> ViewControlFiscalCalendarSetting { get; protected set; }
        public EnumValue<long> EditControlFiscalCalendarSetting { get; protected set; }
        public EnumValue<long> ViewControlProjectJobHeaderSetting { get; protected set; }
        public EnumValue<long> EditControlProjectJobHeaderSetting { get; protected set; }
        public EnumValue<long> ViewControlJobTrackingSetting { get; protected set; }
        public EnumValue<long> EditControlJobTrackingSetting { get; protected set; }
        public EnumValue<long> ViewInspectCustomInspectionsSetting { get; protected set; }
        public EnumValue<long> EditInspectCustomInspectionsSetting { get; protected set; }
        /// <summary>
        /// The remaining pairs are daily planning 408/409, equipment inspections 410/411,
        /// inspection review 412/413, work planning notifications 414/415 and HD tag list values
        /// 416/417. EditPlatformConfigureHDTagListValuesSetting at 417 is the top of the run.
        /// </summary>
        public EnumValue<long> ViewPlanProgressDailyPlanningSetting { get; protected set; }
        public EnumValue<long> EditPlanProgressDailyPlanningSetting { get; protected set; }
        public EnumValue<long> ViewInspectEquipmentInspectionsSetting { get; protected set; }
        public EnumValue<long> EditInspectEquipmentInspectionsSetting { get; protected set; }
        public EnumValue<long> ViewInspectInspectionReviewSetting { get; protected set; }
        public EnumValue<long> EditInspectInspectionReviewSetting { get; protected set; }
        public EnumValue<long> ViewPlanProgressWorkPlanningNotificationsSetting { get; protected set; }
        public EnumValue<long> EditPlanProgressWorkPlanningNotificationsSetting { get; protected set; }
        public EnumValue<long> ViewPlatformConfigureHDTagListValuesSetting { get; protected set; }
        public EnumValue<long> EditPlatformConfigureHDTagListValuesSetting { get; protected set; }
        /// <summary>
        /// The employee entries are 76 to 79 for View, Add, Edit and Delete. The two that follow,
        /// EditPINEmployee and AddCertificationEmployee, are 227 and 228, so the employee names do
        /// not share one numeric range.
        /// </summary>
        public EnumValue<long> ViewEmployee { get; protected set; }
        public EnumValue<long> AddEmployee { get; protected set; }
        public EnumValue<long> EditEmployee { get; protected set; }
        public EnumValue<long> DeleteEmployee { get; protected set; }
        public EnumValue<long> EditPINEmployee { get; protected set; }
        public EnumValue<long> AddCertificationEmployee { get; protected set; }
        /// <summary>
        /// The owned equipment entries run 80 to 84 as View, Edit, Delete and the two assign
        /// entries. AddOwnedEquipment is not in this run; it is declared further down with 164.
        /// </summary>
        public EnumValue<long> ViewOwnedEquipment { get; protected set; }
        public EnumValue<long> EditOwnedEquipment { get; protected set; }
        public EnumValue<long> DeleteOwnedEquipment { get; protected set; }
        public EnumValue<long> AssignAndUnassignQualificationOwnedEquipment { get; protected set; }
        public EnumValue<long> AssignAndUnassignAttachmentOwnedEquipment { get; protected set; }
        /// <summary>
        /// The rented equipment entries are 85 to 90 in one unbroken run: View 85, Add 86, Edit 87,
        /// Delete 88, then the qualification assign entry at 89 and the attachment assign entry at
        /// 90.
        /// </summary>
        public EnumValue<long> ViewRentedEquipment { get; protected set; }
        public EnumValue<long> AddRentedEquipment { get; protected set; }
        public EnumValue<long> EditRentedEquipment { get; protected set; }
        public EnumValue<long> DeleteRentedEquipment { get; protected set; }
        public EnumValue<long> AssignAndUnassignQualificationRentedEquipment { get; protected set; }
        public EnumValue<long> AssignAndUnassignAttachmentRentedEquipment { get; protected set; }
        /// <summary>
        /// The attachment entries (91 to 94), qualification entries (95 to 98) and data block
        /// entries (99 to 102) each follow View, Add, Edit, Delete order, and each block starts one
        /// above the previous block's end.
        /// </summary>
        public EnumValue<long> ViewAttachment { get; protected set; }
        public EnumValue<long> AddAttachment { get; protected set; }
        public EnumValue<long> EditAttachment { get; protected set; }
        public EnumValue<long> DeleteAttachment { get; protected set; }
        public EnumValue<long> ViewQualification { get; protected set; }
        public EnumValue<long> AddQualification { get; protected set; }
        public EnumValue<long> EditQualification { get; protected set; }
        public EnumValue<long> DeleteQualification { get; protected set; }
        public EnumValue<long> ViewDataBlock { get; protected set; }
        public EnumValue<long> AddDataBlock { get; protected set; }
        public EnumValue<long> EditDataBlock { get; protected set; }
        public EnumValue<long> DeleteDataBlock { get; protected set; }
        /// <summary>
        /// The unit of measure entries run 126 to 130 with Copy last. Currency follows at 131 to
        /// 134 with no Copy entry, so the two blocks have different lengths.
        /// </summary>
        public EnumValue<long> ViewUnitOfMeasure { get; protected set; }
        public EnumValue<long> AddUnitOfMeasure { get; protected set; }
        public EnumValue<long> EditUnitOfMeasure { get; protected set; }
        public EnumValue<long> DeleteUnitOfMeasure { get; protected set; }
        public EnumValue<long> CopyUnitOfMeasure { get; protected set; }
        public EnumValue<long> ViewCurrency { get; protected set; }
        public EnumValue<long> AddCurrency { get; protected set; }
        public EnumValue<long> EditCurrency { get; protected set; }
        public EnumValue<long> DeleteCurrency { get; protected set; }
        /// <summary>
        /// The cost category entries run 141 to 145, ending with Copy like the unit of measure
        /// block. They are then followed by material at 146 to 149 and tool at 150 to 153.
        /// </summary>
        public EnumValue<long> ViewCostCategory { get; protected set; }
        public EnumValue<long> AddCostCategory { get; protected set; }
        public EnumValue<long> EditCostCategory { get; protected set; }
        public EnumValue<long> DeleteCostCategory { get; protected set; }
        public EnumValue<long> CopyCostCategory { get; protected set; }
        public EnumValue<long> ViewMaterial { get; protected set; }
        public EnumValue<long> AddMaterial { get; protected set; }
        public EnumValue<long> EditMaterial { get; protected set; }
        public EnumValue<long> DeleteMaterial { get; protected set; }
        public EnumValue<long> ViewTool { get; protected set; }
        public EnumValue<long> AddTool { get; protected set; }
        public EnumValue<long> EditTool { get; protected set; }
        public EnumValue<long> DeleteTool { get; protected set; }
        /// <summary>
        /// AddOwnedEquipment is 164. That sits just below the corporate view set block, far from
        /// the other owned equipment entries at 80 to 84.
        /// </summary>
        public EnumValue<long> AddOwnedEquipment { get; protected set; }
        /// <summary>
        /// The corporate view set entries run 165 to 169 and the personal ones 170 to 174, each in
        /// View, Add, Edit, Delete, Share order. The personal block is the corporate block shifted
        /// by five; for example, ShareCorporateViewSet is 169 and SharePersonalViewSet 174.
        /// </summary>
        public EnumValue<long> ViewCorporateViewSet { get; protected set; }
        public EnumValue<long> AddCorporateViewSet { get; protected set; }
        public EnumValue<long> EditCorporateViewSet { get; protected set; }
        public EnumValue<long> DeleteCorporateViewSet { get; protected set; }
        public EnumValue<long> ShareCorporateViewSet { get; protected set; }
        public EnumValue<long> ViewPersonalViewSet { get; protected set; }
        public EnumValue<long> AddPersonalViewSet { get; protected set; }
        public EnumValue<long> EditPersonalViewSet { get; protected set; }
        public EnumValue<long> DeletePersonalViewSet { get; protected set; }
        public EnumValue<long> SharePersonalViewSet { get; protected set; }
        /// <summary>
        /// In the custom data block entries (175 to 179), Share (178) comes before Delete (179).
        /// That differs from the view set blocks, where Delete precedes Share.
        /// </summary>
        public EnumValue<long> ViewCustomDataBlock { get; protected set; }
        public EnumValue<long> AddCustomDataBlock { get; protected set; }
        public EnumValue<long> EditCustomDataBlock { get; protected set; }
        public EnumValue<long> ShareCustomDataBlock { get; protected set; }
        public EnumValue<long> DeleteCustomDataBlock { get; protected set; }
        /// <summary>
        /// The task data block has only View 180 and Edit 181, with no Add or Delete entry.
        /// </summary>
        public EnumValue<long> ViewTaskDataBlock { get; protected set; }
        public EnumValue<long> EditTaskDataBlock { get; protected set; }
        /// <summary>
        /// The cost item entries run 182 to 186: Add, Edit, Delete, Move and IndentOrOutdent. There
        /// is no View entry in this block.
        /// </summary>
        public EnumValue<long> AddCostItem { get; protected set; }
        public EnumValue<long> EditCostItem { get; protected set; }
        public EnumValue<long> DeleteCostItem { get; protected set; }
        public EnumValue<long> MoveCostItem { get; protected set; }
        public EnumValue<long> IndentOrOutdentCostItem { get; protected set; }
        /// <summary>
        /// The budget and estimate entries run 189 to 196. The original budget and current budget
        /// names have View entries only (189 to 192). The current estimate names have View and Edit
        /// pairs for the data block (193/194) and the cost category (195/196).
        /// </summary>
        public EnumValue<long> ViewOriginalBudget { get; protected set; }
        public EnumValue<long> ViewOriginalBudgetCostCategory { get; protected set; }
        public EnumValue<long> ViewCurrentBudgetDataBlock { get; protected set; }
        public EnumValue<long> ViewCurrentBudgetCostCategory { get; protected set; }
        public EnumValue<long> ViewCurrentEstimateDataBlock { get; protected set; }
        public EnumValue<long> EditCurrentEstimateDataBlock { get; protected set; }
        public EnumValue<long> ViewCurrentEstimateCostCategory { get; protected set; }
        public EnumValue<long> EditCurrentEstimateCostCategory { get; protected set; }
        /// <summary>
        /// The change order entries run 197 to 208. The first seven (197 to 203) cover any change
        /// order, and the five "My" entries take 204 to 208. For example, SubmitChangeOrder is 201
        /// and SubmitMyChangeOrder 207.
        /// </summary>
        public EnumValue<long> ViewChangeOrder { get; protected set; }
        public EnumValue<long> ViewAnyChangeOrder { get; protected set; }
        public EnumValue<long> ViewAnyDraftChangeOrder { get; protected set; }
        public EnumValue<long> EditAnyDraftChangeOrder { get; protected set; }
        public EnumValue<long> SubmitChangeOrder { get; protected set; }
        public EnumValue<long> ReviseChangeOrder { get; protected set; }
        public EnumValue<long> ApproveOrRejectChangeOrder { get; protected set; }
        public EnumValue<long> ViewMyChangeOrder { get; protected set; }
        public EnumValue<long> AddMyChangeOrder { get; protected set; }
        public EnumValue<long> EditMyChangeOrder { get; protected set; }
        public EnumValue<long> SubmitMyChangeOrder { get; protected set; }
        public EnumValue<long> DeleteMyChangeOrder { get; protected set; }
        /// <summary>
        /// The actuals entries are 209 to 212. Edit is split into current (210) and non-current
        /// (211) entries, sitting between the data block view at 209 and the cost category view at
        /// 212.
        /// </summary>
        public EnumValue<long> ViewActualsDataBlock { get; protected set; }
        public EnumValue<long> EditCurrentActuals { get; protected set; }
        public EnumValue<long> EditNonCurrentActuals { get; protected set; }
        public EnumValue<long> ViewActualsCostCategory { get; protected set; }
        /// <summary>
        /// The forecast entries run 213 to 220: forecast View/Edit 213/214, the cost category
        /// View/Edit 215/216, delta view 217, then live forecast View 218, Push 219 and Edit 220.
        /// Push comes before Edit in number.
        /// </summary>
        public EnumValue<long> ViewForecast { get; protected set; }
        public EnumValue<long> EditForecast { get; protected set; }
        public EnumValue<long> ViewForecastCostCategory { get; protected set; }
        public EnumValue<long> EditForecastCostCategory { get; protected set; }
        public EnumValue<long> ViewForecastDelta { get; protected set; }
        public EnumValue<long> ViewLiveForecast { get; protected set; }
        public EnumValue<long> PushLiveForecast { get; protected set; }
        public EnumValue<long> EditLiveForecast { get; protected set; }
        /// <summary>
        /// The pay item entries are 221 to 224 in View, Add, Edit, Delete order.
        /// </summary>
        public EnumValue<long> ViewPayItem { get; protected set; }
        public EnumValue<long> AddPayItem { get; protected set; }
        public EnumValue<long> EditPayItem { get; protected set; }
        public EnumValue<long> DeletePayItem { get; protected set; }
        /// <summary>
        /// The integration entries are the highest numbers in the table, 434 to 441. They are
        /// declared here, between pay items (224) and ViewInfinyD (225), so declaration order says
        /// nothing about numeric size.
        /// </summary>
        public EnumValue<long> ViewIntegrations { get; protected set; }
        /// <summary>
        /// The five push entries run 435 to 439, from structure alone up to structure with budget,
        /// live forecast and actual quantity together. The combined entry is its own number (439),
        /// not a sum or mask of the others; 435 + 436 is not 439.
        /// </summary>
        public EnumValue<long> PushCBSStructure { get; protected set; }
        public EnumValue<long> PushCBSStructureAndBudget { get; protected set; }
        public EnumValue<long> PushCBSStructureAndLiveForecast { get; protected set; }
        public EnumValue<long> PushCBSStructureAndActualQty { get; protected set; }
        public EnumValue<long> PushCBSStructureBudgetLiveForecastAndActualQty { get; protected set; }
        /// <summary>
        /// ViewActualCostAndHours (440) and ViewActualQty (441) close the integration block.
        /// </summary>
        public EnumValue<long> ViewActualCostAndHours { get; protected set; }
        public EnumValue<long> ViewActualQty { get; protected set; }
        /// <summary>
        /// ViewInfinyD is 225, one below ActivateClosedProject's 226.
        /// </summary>
        public EnumValue<long> ViewInfinyD { get; protected set; }
        /// <summary>
        /// The progress settings form ten five-entry blocks from 231 to 280. Each block is ordered
        /// View, Manage, Add, Edit, Delete, with numbers rising by one. Block n (counting from 0)
        /// starts at 231 + 5n. For example, the shift block is the fifth (n = 4), so
        /// ViewProgressShift is 231 + 20 = 251 and DeleteProgressShift 255.
        /// </summary>
        public EnumValue<long> ViewProgressPayrollIndicator { get; protected set; }
        public EnumValue<long> ManageProgressPayrollIndicator { get; protected set; }
        public EnumValue<long> AddProgressPayrollIndicator { get; protected set; }
        public EnumValue<long> EditProgressPayrollIndicator { get; protected set; }
        public EnumValue<long> DeleteProgressPayrollIndicator { get; protected set; }
        /// <summary>
        /// The note tag block is 236 to 240 and the plan status block 241 to 245, following the
        /// same View, Manage, Add, Edit, Delete order.
        /// </summary>
        public EnumValue<long> ViewProgressNoteTag { get; protected set; }
        public EnumValue<long> ManageProgressNoteTag { get; protected set; }
        public EnumValue<long> AddProgressNoteTag { get; protected set; }
        public EnumValue<long> EditProgressNoteTag { get; protected set; }
        public EnumValue<long> DeleteProgressNoteTag { get; protected set; }
        public EnumValue<long> ViewProgressPlanStatus { get; protected set; }
        public EnumValue<long> ManageProgressPlanStatus { get; protected set; }
        public EnumValue<long> AddProgressPlanStatus { get; protected set; }
        public EnumValue<long> EditProgressPlanStatus { get; protected set; }
        public EnumValue<long> DeleteProgressPlanStatus { get; protected set; }
        /// <summary>
        /// The names spelled Questionnairy take 246 to 250 here. Their Plan counterparts further
        /// down use the same spelling, so lookups by name must use it too.
        /// </summary>
        public EnumValue<long> ViewProgressEmployeeQuestionnairy { get; protected set; }
        public EnumValue<long> ManageProgressEmployeeQuestionnairy { get; protected set; }
        public EnumValue<long> AddProgressEmployeeQuestionnairy { get; protected set; }
        public EnumValue<long> EditProgressEmployeeQuestionnairy { get; protected set; }
        public EnumValue<long> DeleteProgressEmployeeQuestionnairy { get; protected set; }
        public EnumValue<long> ViewProgressShift { get; protected set; }
        public EnumValue<long> ManageProgressShift { get; protected set; }
        public EnumValue<long> AddProgressShift { get; protected set; }
        public EnumValue<long> EditProgressShift { get; protected set; }
        public EnumValue<long> DeleteProgressShift { get; protected set; }
        /// <summary>
        /// The signout authority block is 256 to 260 and the dollar display block 261 to 265.
        /// </summary>
        public EnumValue<long> ViewProgressEmployeeSignoutAuthority { get; protected set; }
        public EnumValue<long> ManageProgressEmployeeSignoutAuthority { get; protected set; }
        public EnumValue<long> AddProgressEmployeeSignoutAuthority { get; protected set; }
        public EnumValue<long> EditProgressEmployeeSignoutAuthority { get; protected set; }
        public EnumValue<long> DeleteProgressEmployeeSignoutAuthority { get; protected set; }
        public EnumValue<long> ViewProgressDollarDisplay { get; protected set; }
        public EnumValue<long> ManageProgressDollarDisplay { get; protected set; }
        public EnumValue<long> AddProgressDollarDisplay { get; protected set; }
        public EnumValue<long> EditProgressDollarDisplay { get; protected set; }
        public EnumValue<long> DeleteProgressDollarDisplay { get; protected set; }
        /// <summary>
        /// The future plan display block (266 to 270) has no Plan counterpart in the table. This is
        /// why the last two progress blocks sit 92 below their Plan counterparts while the earlier
        /// ones sit 97 below. For example, ViewProgressWeekStartDay is 276 and ViewPlanWeekStartDay
        /// 368, a gap of 92, but ViewProgressShift 251 and ViewPlanShift 348 differ by 97.
        /// </summary>
        public EnumValue<long> ViewFuturePlanDisplay { get; protected set; }
        public EnumValue<long> ManageFuturePlanDisplay { get; protected set; }
        public EnumValue<long> AddFuturePlanDisplay { get; protected set; }
        public EnumValue<long> EditFuturePlanDisplay { get; protected set; }
        public EnumValue<long> DeleteFuturePlanDisplay { get; protected set; }
        /// <summary>
        /// The straight time, overtime and double time block is 271 to 275, and the week start day
        /// block 276 to 280, closing the progress settings.
        /// </summary>
        public EnumValue<long> ViewProgressStraighttimeOrOvertimeOrDoubletime { get; protected set; }
        public EnumValue<long> ManageProgressStraighttimeOrOvertimeOrDoubletime { get; protected set; }
        public EnumValue<long> AddProgressStraighttimeOrOvertimeOrDoubletime { get; protected set; }
        public EnumValue<long> EditProgressStraighttimeOrOvertimeOrDoubletime { get; protected set; }
        public EnumValue<long> DeleteProgressStraighttimeOrOvertimeOrDoubletime { get; protected set; }
        public EnumValue<long> ViewProgressWeekStartDay { get; protected set; }
        public EnumValue<long> ManageProgressWeekStartDay { get; protected set; }
        public EnumValue<long> AddProgressWeekStartDay { get; protected set; }
        public EnumValue<long> EditProgressWeekStartDay { get; protected set; }
        public EnumValue<long> DeleteProgressWeekStartDay { get; protected set; }
        /// <summary>
        /// The progress daily plan entries come as two six-entry blocks: assigned to me 281 to 286,
        /// and assigned to other 287 to 292. Each runs View, Add, Edit, Delete, ApproveHours,
        /// ApproveQuantity, so the matching "Other" entry is always six higher. For example,
        /// ApproveHoursProgressDailyPlansAssignedToMe is 285 and the Other one 291.
        /// </summary>
        public EnumValue<long> ViewProgressDailyPlansAssignedToMe { get; protected set; }
        public EnumValue<long> AddProgressDailyPlansAssignedToMe { get; protected set; }
        public EnumValue<long> EditProgressDailyPlansAssignedToMe { get; protected set; }
        public EnumValue<long> DeleteProgressDailyPlansAssignedToMe { get; protected set; }
        public EnumValue<long> ApproveHoursProgressDailyPlansAssignedToMe { get; protected set; }
        public EnumValue<long> ApproveQuantityProgressDailyPlansAssignedToMe { get; protected set; }
        public EnumValue<long> ViewProgressDailyPlansAssignedToOther { get; protected set; }
        public EnumValue<long> AddProgressDailyPlansAssignedToOther { get; protected set; }
        public EnumValue<long> EditProgressDailyPlansAssignedToOther { get; protected set; }
        public EnumValue<long> DeleteProgressDailyPlansAssignedToOther { get; protected set; }
        public EnumValue<long> ApproveHoursProgressDailyPlansAssignedToOther { get; protected set; }
        public EnumValue<long> ApproveQuantityProgressDailyPlansAssignedToOther { get; protected set; }
        /// <summary>
        /// The question entries are equipment 293 to 296 and custom 297 to 300, each in View, Add,
        /// Edit, Delete order with no Manage entry.
        /// </summary>
        public EnumValue<long> ViewEquipmentQuestion { get; protected set; }
        public EnumValue<long> AddEquipmentQuestion { get; protected set; }
        public EnumValue<long> EditEquipmentQuestion { get; protected set; }
        public EnumValue<long> DeleteEquipmentQuestion { get; protected set; }
        public EnumValue<long> ViewCustomQuestion { get; protected set; }
        public EnumValue<long> AddCustomQuestion { get; protected set; }
        public EnumValue<long> EditCustomQuestion { get; protected set; }
        public EnumValue<long> DeleteCustomQuestion { get; protected set; }
        /// <summary>
        /// The inspection entries are equipment 301 to 305 and custom 306 to 310. Each is View,
        /// Add, Edit, Delete, Publish, so each custom entry is five above its equipment twin; for
        /// example, PublishEquipmentInspection is 305 and PublishCustomInspection 310.
        /// </summary>
        public EnumValue<long> ViewEquipmentInspection { get; protected set; }
        public EnumValue<long> AddEquipmentInspection { get; protected set; }
        public EnumValue<long> EditEquipmentInspection { get; protected set; }
        public EnumValue<long> DeleteEquipmentInspection { get; protected set; }
        public EnumValue<long> PublishEquipmentInspection { get; protected set; }
        public EnumValue<long> ViewCustomInspection { get; protected set; }
        public EnumValue<long> AddCustomInspection { get; protected set; }
        public EnumValue<long> EditCustomInspection { get; protected set; }
        public EnumValue<long> DeleteCustomInspection { get; protected set; }
        public EnumValue<long> PublishCustomInspection { get; protected set; }
        /// <summary>
        /// The inspection type entries follow the five-entry View, Manage, Add, Edit, Delete order:
        /// equipment 311 to 315, custom 316 to 320.
        /// </summary>
        public EnumValue<long> ViewEquipmentInspectionType { get; protected set; }
        public EnumValue<long> ManageEquipmentInspectionType { get; protected set; }
        public EnumValue<long> AddEquipmentInspectionType { get; protected set; }
        public EnumValue<long> EditEquipmentInspectionType { get; protected set; }
        public EnumValue<long> DeleteEquipmentInspectionType { get; protected set; }
        public EnumValue<long> ViewCustomInspectionType { get; protected set; }
        public EnumValue<long> ManageCustomInspectionType { get; protected set; }
        public EnumValue<long> AddCustomInspectionType { get; protected set; }
        public EnumValue<long> EditCustomInspectionType { get; protected set; }
        public EnumValue<long> DeleteCustomInspectionType { get; protected set; }
        /// <summary>
        /// The result views are 321 for equipment and 322 for custom.
        /// </summary>
        public EnumValue<long> ViewEquipmentInspectionResult { get; protected set; }
        public EnumValue<long> ViewCustomInspectionResult { get; protected set; }
        /// <summary>
        /// The perform entries are 323 for equipment and 324 for custom, in the same
        /// equipment-then-custom order as the result views.
        /// </summary>
        public EnumValue<long> PerformPerformEquipmentInspection { get; protected set; }
        public EnumValue<long> PerformPerformCustomInspection { get; protected set; }
        /// <summary>
        /// SendCommunication is 325. It is the last number before the project information settings
        /// pair at 326 and 327, which are declared much earlier.
        /// </summary>
        public EnumValue<long> SendCommunication { get; protected set; }
        /// <summary>
        /// The plan settings form nine five-entry blocks from 328 to 372, in the same View, Manage,
        /// Add, Edit, Delete order as the progress blocks. Block n starts at 328 + 5n. For example,
        /// the shift block is n = 4, so ViewPlanShift is 348 and DeletePlanShift 352.
        /// </summary>
        public EnumValue<long> ViewPlanPayrollIndicator { get; protected set; }
        public EnumValue<long> ManagePlanPayrollIndicator { get; protected set; }
        public EnumValue<long> AddPlanPayrollIndicator { get; protected set; }
        public EnumValue<long> EditPlanPayrollIndicator { get; protected set; }
        public EnumValue<long> DeletePlanPayrollIndicator { get; protected set; }
        /// <summary>
        /// The note tag block is 333 to 337 and the plan status block 338 to 342, so the status
        /// entries carry the doubled word as in ViewPlanPlanStatus.
        /// </summary>
        public EnumValue<long> ViewPlanNoteTag { get; protected set; }
        public EnumValue<long> ManagePlanNoteTag { get; protected set; }
        public EnumValue<long> AddPlanNoteTag { get; protected set; }
        public EnumValue<long> EditPlanNoteTag { get; protected set; }
        public EnumValue<long> DeletePlanNoteTag { get; protected set; }
        public EnumValue<long> ViewPlanPlanStatus { get; protected set; }
        public EnumValue<long> ManagePlanPlanStatus { get; protected set; }
        public EnumValue<long> AddPlanPlanStatus { get; protected set; }
        public EnumValue<long> EditPlanPlanStatus { get; protected set; }
        public EnumValue<long> DeletePlanPlanStatus { get; protected set; }
        /// <summary>
        /// The Questionnairy block here is 343 to 347, exactly 97 above its progress twin. For
        /// example, ViewProgressEmployeeQuestionnairy is 246 and ViewPlanEmployeeQuestionnairy 343.
        /// </summary>
        public EnumValue<long> ViewPlanEmployeeQuestionnairy { get; protected set; }
        public EnumValue<long> ManagePlanEmployeeQuestionnairy { get; protected set; }
        public EnumValue<long> AddPlanEmployeeQuestionnairy { get; protected set; }
        public EnumValue<long> EditPlanEmployeeQuestionnairy { get; protected set; }
        public EnumValue<long> DeletePlanEmployeeQuestionnairy { get; protected set; }
        public EnumValue<long> ViewPlanShift { get; protected set; }
        public EnumValue<long> ManagePlanShift { get; protected set; }
        public EnumValue<long> AddPlanShift { get; protected set; }
        public EnumValue<long> EditPlanShift { get; protected set; }
        public EnumValue<long> DeletePlanShift { get; protected set; }
        /// <summary>
        /// The signout authority block is 353 to 357 and the dollar display block 358 to 362. The
        /// week start day block, 368 to 372, follows directly after the straight time block at 363
        /// to 367, since no future plan display block sits between them.
        /// </summary>
        public EnumValue<long> ViewPlanEmployeeSignoutAuthority { get; protected set; }
        public EnumValue<long> ManagePlanEmployeeSignoutAuthority { get; protected set; }
        public EnumValue<long> AddPlanEmployeeSignoutAuthority { get; protected set; }
        public EnumValue<long> EditPlanEmployeeSignoutAuthority { get; protected set; }
        public EnumValue<long> DeletePlanEmployeeSignoutAuthority { get; protected set; }
        public EnumValue<long> ViewPlanDollarDisplay { get; protected set; }
        public EnumValue<long> ManagePlanDollarDisplay { get; protected set; }
        public EnumValue<long> AddPlanDollarDisplay { get; protected set; }
        public EnumValue<long> EditPlanDollarDisplay { get; protected set; }
        public EnumValue<long> DeletePlanDollarDisplay { get; protected set; }
        public EnumValue<long> ViewPlanStraighttimeOrOvertimeOrDoubletime { get; protected set; }
        public EnumValue<long> ManagePlanStraighttimeOrOvertimeOrDoubletime { get; protected set; }
        public EnumValue<long> AddPlanStraighttimeOrOvertimeOrDoubletime { get; protected set; }
        public EnumValue<long> EditPlanStraighttimeOrOvertimeOrDoubletime { get; protected set; }
        public EnumValue<long> DeletePlanStraighttimeOrOvertimeOrDoubletime { get; protected set; }
        public EnumValue<long> ViewPlanWeekStartDay { get; protected set; }
        public EnumValue<long> ManagePlanWeekStartDay { get; protected set; }
        public EnumValue<long> AddPlanWeekStartDay { get; protected set; }
        public EnumValue<long> EditPlanWeekStartDay { get; protected set; }
        public EnumValue<long> DeletePlanWeekStartDay { get; protected set; }
        /// <summary>
        /// The components and quantities entries are 373 to 376 in View, Add, Edit, Delete order.
        /// </summary>
        public EnumValue<long> ViewComponentsAndQuantities { get; protected set; }
        public EnumValue<long> AddComponentsAndQuantities { get; protected set; }
        public EnumValue<long> EditComponentsAndQuantities { get; protected set; }
        public EnumValue<long> DeleteComponentsAndQuantities { get; protected set; }
        /// <summary>
        /// The workplan entries run 377 to 383. Delete is split into assigned to me (380) and
        /// assigned to other (381), followed by Approve 382 and Reject 383.
        /// </summary>
        public EnumValue<long> ViewWorkplansOrPackages { get; protected set; }
        public EnumValue<long> AddWorkplansOrPackages { get; protected set; }
        public EnumValue<long> EditWorkplansOrPackages { get; protected set; }
        public EnumValue<long> DeleteWorkplansOrPackagesAssignedToMe { get; protected set; }
        public EnumValue<long> DeleteWorkplansOrPackagesAssignedToOther { get; protected set; }
        public EnumValue<long> ApproveWorkplansOrPackages { get; protected set; }
        public EnumValue<long> RejectWorkplansOrPackages { get; protected set; }
        /// <summary>
        /// The plan daily plan entries mirror the progress ones at a fixed gap of 103.
        /// ViewPlanDailyPlansAssignedToMe is 384 against 281 for progress, and
        /// ApproveQuantityPlanDailyPlansAssignedToOther is 395 against 292. Within each six-entry
        /// block the order is View, Add, Edit, Delete, ApproveHours, ApproveQuantity.
        /// </summary>
        public EnumValue<long> ViewPlanDailyPlansAssignedToMe { get; protected set; }
        public EnumValue<long> AddPlanDailyPlansAssignedToMe { get; protected set; }
        public EnumValue<long> EditPlanDailyPlansAssignedToMe { get; protected set; }
        public EnumValue<long> DeletePlanDailyPlansAssignedToMe { get; protected set; }
        public EnumValue<long> ApproveHoursPlanDailyPlansAssignedToMe { get; protected set; }
        public EnumValue<long> ApproveQuantityPlanDailyPlansAssignedToMe { get; protected set; }
        public EnumValue<long> ViewPlanDailyPlansAssignedToOther { get; protected set; }
        public EnumValue<long> AddPlanDailyPlansAssignedToOther { get; protected set; }
        public EnumValue<long> EditPlanDailyPlansAssignedToOther { get; protected set; }
        public EnumValue<long> DeletePlanDailyPlansAssignedToOther { get; protected set; }
        public EnumValue<long> ApproveHoursPlanDailyPlansAssignedToOther { get; protected set; }
        public EnumValue<long> ApproveQuantityPlanDailyPlansAssignedToOther { get; protected set; }
        /// <summary>
        /// The claiming scheme entries are View 420, Add 421 and Edit 422, but
        /// DeleteClaimingSchemes is 433. Delete therefore does not follow Edit by one, unlike most
        /// View/Add/Edit/Delete blocks in the table.
        /// </summary>
        public EnumValue<long> ViewClaimingSchemes { get; protected set; }
        public EnumValue<long> AddClaimingSchemes { get; protected set; }
        public EnumValue<long> EditClaimingSchemes { get; protected set; }
        public EnumValue<long> DeleteClaimingSchemes { get; protected set; }
        /// <summary>
        /// The reports and dashboard entries are View 418 and Manage 419. They are declared last,
        /// yet their numbers are lower than the claiming scheme entries just above.
        /// </summary>
        public EnumValue<long> ViewReportsAndDashboard { get; protected set; }
        public EnumValue<long> ManageReportsAndDashboard { get; protected set; }
    }
}

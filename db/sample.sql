-- A few rows for the README's example requests; loading them again changes nothing.
INSERT IGNORE INTO SEC.Users (UserId, UserName, FirstName) VALUES (1, 'jdoe', 'John'), (2, 'asmith', 'Anna');

INSERT IGNORE INTO MMS.Assets (AssetId, ParentAssetId, AssetName) VALUES
    (1, NULL, 'Plant'), (2, 1, 'Hot Mill'), (3, 2, 'Crane 7');

INSERT IGNORE INTO MMS.WorkOrders (WorkOrderId, WorkOrderName, Title, AssetId, TypeCode, CraftName, DownHours, DownDayCode,
    WorkOrderStatusCode, PlannedHours, NumberOfWorkers, OpenedBy, OpenTimestamp, Comments) VALUES
    (1, 'WO-1001', 'Replace hoist brake pads', 3, 'PM', 'Mechanical', 2.5, 'D', 'O', 4, 2, 'jdoe', '2026-12-01 07:30', 'Brake slips under load.'),
    (2, 'WO-1002', 'Inspect pendant cable', 3, 'CM', 'Electrical', 0, 'N', 'C', 1, 1, 'asmith', '2026-12-02 09:00', NULL);

INSERT IGNORE INTO FORMS.Forms (FormId, FormName, LayoutCode) VALUES (1, 'Crane inspection', 'T'), (2, 'Daily check', 'D');
INSERT IGNORE INTO FORMS.FormOptions (FormOptionId, FormId, SortOrder, OptionText) VALUES
    (1, 1, 1, 'OK'), (2, 1, 2, 'Defective'), (3, 1, 3, 'N/A');
INSERT IGNORE INTO FORMS.FormSections (SectionId, FormId, SortOrder, SectionName, SectionTitle) VALUES
    (1, 1, 1, 'Hoist', 'Item'), (2, 1, 2, 'Bridge', 'Item'), (3, 2, 1, 'Cart', 'Item');
INSERT IGNORE INTO FORMS.FormQuestions (QuestionId, SectionId, SortOrder, QuestionText) VALUES
    (1, 1, 1, 'Hook and latch'), (2, 1, 2, 'Wire rope'), (3, 2, 1, 'Bridge brakes'), (4, 3, 1, 'Tires'), (5, 3, 2, 'Horn');
INSERT IGNORE INTO FORMS.FormInstances (FormInstanceId, FormId, AssetId, ProductionDate, Shift, Crew, Comments) VALUES
    (1, 1, 3, '2026-12-03', '1', 'A', 'Rope shows wear.'), (2, 2, 3, '2026-12-03', '2', 'B', NULL);
INSERT IGNORE INTO FORMS.FormAnswers (FormInstanceId, QuestionId, Acceptable, Defective, NA, Comments) VALUES
    (1, 1, 1, 0, 0, NULL), (1, 2, 0, 1, 0, 'Frayed'), (1, 3, 0, 0, 1, NULL), (2, 4, 1, 0, 0, '1520 h'), (2, 5, 0, 1, 0, NULL);

/*
 * Keeps the holiday periods of seven zones as bindable nullable dates and moves them between the
 * screen and the device. A read starts in DownloadZones, which subscribes
 * Device_PrepairedDataEvent, clears the device queue and runs an HdayBlock read on a worker
 * thread. Each reply of seven ints that passes the SELECTED_ZONE filter reaches SetZoneDateTime,
 * which decodes it into one start and resume property pair. A write runs the other way:
 * UploadZones2 copies every field into the els table through PrepareTable, PrepareElements turns
 * one zone's row into six DateResponseModel items, these are sent one at a time, and DownloadZones
 * then reads the zone back. SELECTED_ZONE must name the zone being read, because replies with any
 * other applicationId are dropped and decoded dates go into its properties.
 */
using SOLDERIA.BlockComm;
using SOLDERIA.Devices;
using SOLDERIA.Enums;
using SOLDERIA.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SOLDERIA.WindowsModels
{
    /// <summary>
    /// Screen model for the holiday schedule. It holds seven zones with six periods each, and each
    /// period has a start date and a resume date. Data is read from the device through HdayBlock
    /// and the PrepairedDataEvent, and written back one period at a time.
    /// </summary>
    public class HolidayWindowModel : Base.BaseViewModel
    {
        #region DefaultValues

        /// <summary>
        /// Snapshot of all periods, indexed as [zone - 1, period - 1, 0 for start or 1 for resume].
        /// PrepareTable rebuilds it before each upload, so it is only current right after that
        /// call.
        /// </summary>
        private DateTime?[,,] els;

        /// <summary>
        /// Field naming is zone{zone}{period} for the start date and zone{zone}{period}a for the
        /// resume date. For example, zone34 is the start of zone 3, period 4, and zone34a is its
        /// resume. Null means the period is unset.
        /// </summary>
        private DateTime? zone11 = null;
        /// <summary>
        /// zone11a and every other field ending in a are written by SetZoneDateTime in the same
        /// branch as their start field, both to dates or both to null. Only the public setters can
        /// leave a pair with one half set and the other null.
        /// </summary>
        private DateTime? zone11a = null;
        private DateTime? zone12 = null;
        private DateTime? zone12a = null;
        private DateTime? zone13 = null;
        private DateTime? zone13a = null;
        private DateTime? zone14 = null;
        private DateTime? zone14a = null;
        private DateTime? zone15 = null;
        private DateTime? zone15a = null;
        private DateTime? zone16 = null;
        private DateTime? zone16a = null;

        /// <summary>
        /// The zone 3 block is declared ahead of zone 2. The order has no effect, because
        /// PrepareTable and SetZoneDateTime name each field explicitly, so zone 3 still maps to els
        /// row 2 and to the SELECTED_ZONE == 3 branches.
        /// </summary>
        private DateTime? zone31 = null;
        private DateTime? zone31a = null;
        private DateTime? zone32 = null;
        private DateTime? zone32a = null;
        private DateTime? zone33 = null;
        private DateTime? zone33a = null;
        private DateTime? zone34 = null;
        private DateTime? zone34a = null;
        private DateTime? zone35 = null;
        private DateTime? zone35a = null;
        private DateTime? zone36 = null;
        private DateTime? zone36a = null;

        /// <summary>
        /// Zone 2 maps to els row 1, so zone21 ends up at els[1, 0, 0] and zone26a at els[1, 5, 1].
        /// An upload of zone 2 sends them as the start of RecordID 11 and the resume of RecordID
        /// 16.
        /// </summary>
        private DateTime? zone21 = null;
        private DateTime? zone21a = null;
        private DateTime? zone22 = null;
        private DateTime? zone22a = null;
        private DateTime? zone23 = null;
        private DateTime? zone23a = null;
        private DateTime? zone24 = null;
        private DateTime? zone24a = null;
        private DateTime? zone25 = null;
        private DateTime? zone25a = null;
        private DateTime? zone26 = null;
        private DateTime? zone26a = null;

        /// <summary>
        /// PrepareTable copies these zone 4 fields on every upload, whatever zone is being sent,
        /// but PrepareElements only reads the row of the zone passed to it.
        /// </summary>
        private DateTime? zone41 = null;
        private DateTime? zone41a = null;
        private DateTime? zone42 = null;
        private DateTime? zone42a = null;
        private DateTime? zone43 = null;
        private DateTime? zone43a = null;
        private DateTime? zone44 = null;
        private DateTime? zone44a = null;
        private DateTime? zone45 = null;
        private DateTime? zone45a = null;
        private DateTime? zone46 = null;
        private DateTime? zone46a = null;

        /// <summary>
        /// A zone that has never been downloaded keeps all twelve of its fields null. Uploading
        /// zone 5 in that state sends six items whose start and resume dates are all null.
        /// </summary>
        private DateTime? zone51 = null;
        private DateTime? zone51a = null;
        private DateTime? zone52 = null;
        private DateTime? zone52a = null;
        private DateTime? zone53 = null;
        private DateTime? zone53a = null;
        private DateTime? zone54 = null;
        private DateTime? zone54a = null;
        private DateTime? zone55 = null;
        private DateTime? zone55a = null;
        private DateTime? zone56 = null;
        private DateTime? zone56a = null;

        /// <summary>
        /// Apart from their null initializers, these fields change only through the ZoneXY
        /// properties. That happens either when SetZoneDateTime decodes a reply or when a caller
        /// sets a property directly.
        /// </summary>
        private DateTime? zone61 = null;
        private DateTime? zone61a = null;
        private DateTime? zone62 = null;
        private DateTime? zone62a = null;
        private DateTime? zone63 = null;
        private DateTime? zone63a = null;
        private DateTime? zone64 = null;
        private DateTime? zone64a = null;
        private DateTime? zone65 = null;
        private DateTime? zone65a = null;
        private DateTime? zone66 = null;
        private DateTime? zone66a = null;

        /// <summary>
        /// Zone 7 is the highest zone with fields. It occupies els row 6, and SetZoneDateTime
        /// reaches it only when SELECTED_ZONE is 7, while a SELECTED_ZONE of 8 or more matches no
        /// branch.
        /// </summary>
        private DateTime? zone71 = null;
        private DateTime? zone71a = null;
        private DateTime? zone72 = null;
        private DateTime? zone72a = null;
        private DateTime? zone73 = null;
        private DateTime? zone73a = null;
        private DateTime? zone74 = null;
        private DateTime? zone74a = null;
        private DateTime? zone75 = null;
        private DateTime? zone75a = null;
        private DateTime? zone76 = null;
        private DateTime? zone76a = null;

        #endregion

        #region Private Fields

        /// <summary>
        /// The initial true is short-lived. The constructor's DownloadZones call sets IsEnabled to
        /// false before its first await, so a new model is already disabled when construction
        /// returns.
        /// </summary>
        private bool isEnabled = true;
        /// <summary>
        /// The zone (1..7) whose periods are shown and accepted from device replies. Replies for
        /// any other zone are dropped. Changing it raises no property notification.
        /// </summary>
        public int SELECTED_ZONE = 1;

        #endregion

        #region Constructor

        /// <summary>
        /// The constructor starts reading zone 1 but does not await it, so the model is returned
        /// while the download is still running. IsEnabled stays false until the download completes.
        /// </summary>
        public HolidayWindowModel()
        {
            // Zone 1 is read here because it matches the initial SELECTED_ZONE, so its replies
            // pass the handler's filter. The subscription, the queue clear and StartLoading all
            // run synchronously inside this call, before the first await, and the returned task is
            // discarded.
            DownloadZones(1);
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Handles device replies on the event. A reply is only applied when it is a list of
        /// exactly seven ints and belongs to the selected zone.
        /// </summary>
        private void Device_PrepairedDataEvent(CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed, int applicationId, bool isACKorNACK = false)
        {
            // The as cast gives null rather than throwing when data has another type, for example
            // a List of bytes or a single boxed value, and the null check below then ignores it.
            List<int> record = data as List<int>;
            // The layout is [record id, start year, start month, start day, resume year, resume
            // month, resume day]. Any other type or length is silently ignored.
            if (record != null && record.Count == 7)
            {
                // The download for a zone can still deliver replies after the user switches zones.
                // This check keeps such replies from being written into the newly selected zone.
                if (applicationId == SELECTED_ZONE)
                {
                    // Example: with SELECTED_ZONE 3 and applicationId 3, the record [14, 24, 7, 1,
                    // 24, 7, 15] calls SetZoneDateTime(14, 24, 7, 1, 24, 7, 15). That sets Zone34
                    // to 1 July 2024 and Zone34a to 15 July 2024.
                    SetZoneDateTime(record[0], record[1], record[2], record[3], record[4], record[5], record[6]);
                }
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Set by DownloadZones and UploadZones2 around their device work. Every assignment raises
        /// PropertyChanged, so the true, false, true sequence at the end of UploadZones2 and its
        /// closing DownloadZones produces three notifications.
        /// </summary>
        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                // The field is stored before OnPropertyChanged, so a listener that reads IsEnabled
                // while handling the event already sees the new value.
                isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Maps a record id from the device to a property pair. Ids 11..16 are periods 1..6, and
        /// SELECTED_ZONE picks the zone. For example, zone 3 with record 14 sets Zone34 and
        /// Zone34a. Other record ids, or a zone outside 1..7, change nothing.
        /// </summary>
        void SetZoneDateTime(int recordId, int y1, int m1, int d1, int y2, int m2, int d2)
        {
            // Values are set through the properties rather than the fields, so bound controls are
            // notified. Each assignment raises its own change event.
            switch (recordId)
            {
                // Record 11 is period 1 of whichever zone is selected. Each case has seven
                // branches that differ only in the property pair they write, and when
                // SELECTED_ZONE is outside 1..7 no branch matches and the reply changes nothing.
                case 11:
                    // This branch is the one hit right after construction, since the constructor
                    // downloads zone 1 and SELECTED_ZONE starts at 1.
                    if (SELECTED_ZONE == 1)
                    {
                        // A year byte of 255 marks an unset period. If either date carries it,
                        // both halves are cleared, so a period is never shown half filled.
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone11 = null;
                            Zone11a = null;
                        }
                        else
                        {
                            // Years are stored as an offset from 2000, so y1 = 24 gives 2024. A
                            // month or day outside the calendar makes the DateTime constructor
                            // throw ArgumentOutOfRangeException.
                            Zone11 = new DateTime(2000 + y1, m1, d1);
                            // The resume date is built after Zone11 has been assigned. If only the
                            // resume values are out of range, the exception leaves Zone11 holding
                            // the new start and Zone11a its previous value.
                            Zone11a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 2)
                    {
                        // The check covers years only. y1 = 24 with y2 = 255 clears both Zone21
                        // and Zone21a, while y1 = 24 with m1 = 13 reaches the constructor and
                        // throws.
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone21 = null;
                            Zone21a = null;
                        }
                        else
                        {
                            Zone21 = new DateTime(2000 + y1, m1, d1);
                            Zone21a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 3)
                    {
                        // For zone 3, record 11 writes Zone31 and Zone31a. The reply [11, 25, 12,
                        // 24, 26, 1, 6] gives 24 December 2025 and 6 January 2026, so a period may
                        // span a year boundary.
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone31 = null;
                            Zone31a = null;
                        }
                        else
                        {
                            Zone31 = new DateTime(2000 + y1, m1, d1);
                            Zone31a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 4)
                    {
                        // The start and resume dates are decoded independently. A resume earlier
                        // than its start, such as start year byte 24 and resume year byte 23, is
                        // stored as given.
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone41 = null;
                            Zone41a = null;
                        }
                        else
                        {
                            Zone41 = new DateTime(2000 + y1, m1, d1);
                            Zone41a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 5)
                    {
                        // Zone 5 values go through Zone51 and Zone51a, each of which raises its
                        // own PropertyChanged, so one reply produces two notifications.
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone51 = null;
                            Zone51a = null;
                        }
                        else
                        {
                            Zone51 = new DateTime(2000 + y1, m1, d1);
                            Zone51a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 6)
                    {
                        // Example for zone 6, record 11: the reply [11, 24, 4, 30, 24, 5, 2] gives
                        // Zone61 = 30 April 2024 and Zone61a = 2 May 2024.
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone61 = null;
                            Zone61a = null;
                        }
                        else
                        {
                            Zone61 = new DateTime(2000 + y1, m1, d1);
                            Zone61a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 7)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone71 = null;
                            Zone71a = null;
                        }
                        else
                        {
                            Zone71 = new DateTime(2000 + y1, m1, d1);
                            Zone71a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    break;
                // Record 12 is period 2. With SELECTED_ZONE 5, the record [12, 24, 2, 29, 24, 3,
                // 3] writes Zone52 = 29 February 2024 and Zone52a = 3 March 2024. The same day
                // with year byte 23 would throw, since 2023 has no 29 February.
                case 12:
                    if (SELECTED_ZONE == 1)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone12 = null;
                            Zone12a = null;
                        }
                        else
                        {
                            Zone12 = new DateTime(2000 + y1, m1, d1);
                            Zone12a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 2)
                    {
                        // The unset test for Zone22 also catches a reply where only the start year
                        // is 255, such as y1 = 255 and y2 = 24, and clears both halves.
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone22 = null;
                            Zone22a = null;
                        }
                        else
                        {
                            Zone22 = new DateTime(2000 + y1, m1, d1);
                            Zone22a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 3)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone32 = null;
                            Zone32a = null;
                        }
                        else
                        {
                            Zone32 = new DateTime(2000 + y1, m1, d1);
                            Zone32a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 4)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone42 = null;
                            Zone42a = null;
                        }
                        else
                        {
                            Zone42 = new DateTime(2000 + y1, m1, d1);
                            Zone42a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 5)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone52 = null;
                            Zone52a = null;
                        }
                        else
                        {
                            Zone52 = new DateTime(2000 + y1, m1, d1);
                            Zone52a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 6)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone62 = null;
                            Zone62a = null;
                        }
                        else
                        {
                            Zone62 = new DateTime(2000 + y1, m1, d1);
                            Zone62a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 7)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone72 = null;
                            Zone72a = null;
                        }
                        else
                        {
                            Zone72 = new DateTime(2000 + y1, m1, d1);
                            Zone72a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    break;
                // Record 13 is period 3. SELECTED_ZONE 6 routes it to Zone63 and Zone63a, which
                // PrepareTable later copies into els[5, 2, 0] and els[5, 2, 1].
                case 13:
                    if (SELECTED_ZONE == 1)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone13 = null;
                            Zone13a = null;
                        }
                        else
                        {
                            Zone13 = new DateTime(2000 + y1, m1, d1);
                            Zone13a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 2)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone23 = null;
                            Zone23a = null;
                        }
                        else
                        {
                            Zone23 = new DateTime(2000 + y1, m1, d1);
                            Zone23a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 3)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone33 = null;
                            Zone33a = null;
                        }
                        else
                        {
                            Zone33 = new DateTime(2000 + y1, m1, d1);
                            Zone33a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 4)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone43 = null;
                            Zone43a = null;
                        }
                        else
                        {
                            Zone43 = new DateTime(2000 + y1, m1, d1);
                            Zone43a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 5)
                    {
                        // A year byte of 0 gives 2000 and 99 gives 2099. The value 255 never
                        // becomes a year, because it is caught as unset before any DateTime is
                        // built.
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone53 = null;
                            Zone53a = null;
                        }
                        else
                        {
                            Zone53 = new DateTime(2000 + y1, m1, d1);
                            Zone53a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 6)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone63 = null;
                            Zone63a = null;
                        }
                        else
                        {
                            Zone63 = new DateTime(2000 + y1, m1, d1);
                            Zone63a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 7)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone73 = null;
                            Zone73a = null;
                        }
                        else
                        {
                            Zone73 = new DateTime(2000 + y1, m1, d1);
                            Zone73a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    break;
                // Record 14 is period 4. For SELECTED_ZONE 7 it writes Zone74 and Zone74a, which
                // are stored in els at [6, 3, 0] and [6, 3, 1].
                case 14:
                    if (SELECTED_ZONE == 1)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone14 = null;
                            Zone14a = null;
                        }
                        else
                        {
                            Zone14 = new DateTime(2000 + y1, m1, d1);
                            Zone14a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 2)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone24 = null;
                            Zone24a = null;
                        }
                        else
                        {
                            Zone24 = new DateTime(2000 + y1, m1, d1);
                            Zone24a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 3)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone34 = null;
                            Zone34a = null;
                        }
                        else
                        {
                            Zone34 = new DateTime(2000 + y1, m1, d1);
                            Zone34a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 4)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone44 = null;
                            Zone44a = null;
                        }
                        else
                        {
                            Zone44 = new DateTime(2000 + y1, m1, d1);
                            Zone44a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 5)
                    {
                        // DateTime checks each day against its month, so record 14 with m1 = 4 and
                        // d1 = 31 throws for zone 5 rather than rolling over to 1 May.
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone54 = null;
                            Zone54a = null;
                        }
                        else
                        {
                            Zone54 = new DateTime(2000 + y1, m1, d1);
                            Zone54a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 6)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone64 = null;
                            Zone64a = null;
                        }
                        else
                        {
                            Zone64 = new DateTime(2000 + y1, m1, d1);
                            Zone64a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 7)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone74 = null;
                            Zone74a = null;
                        }
                        else
                        {
                            Zone74 = new DateTime(2000 + y1, m1, d1);
                            Zone74a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    break;
                // Record 15 is period 5. With SELECTED_ZONE 2 and y1 = 255, Zone25 and Zone25a are
                // cleared whatever the month and day values are, since the year test comes first.
                case 15:
                    if (SELECTED_ZONE == 1)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone15 = null;
                            Zone15a = null;
                        }
                        else
                        {
                            Zone15 = new DateTime(2000 + y1, m1, d1);
                            Zone15a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 2)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone25 = null;
                            Zone25a = null;
                        }
                        else
                        {
                            Zone25 = new DateTime(2000 + y1, m1, d1);
                            Zone25a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 3)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone35 = null;
                            Zone35a = null;
                        }
                        else
                        {
                            Zone35 = new DateTime(2000 + y1, m1, d1);
                            Zone35a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 4)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone45 = null;
                            Zone45a = null;
                        }
                        else
                        {
                            Zone45 = new DateTime(2000 + y1, m1, d1);
                            Zone45a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 5)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone55 = null;
                            Zone55a = null;
                        }
                        else
                        {
                            Zone55 = new DateTime(2000 + y1, m1, d1);
                            Zone55a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 6)
                    {
                        // For zone 6, period 5, a cleared reply sets both Zone65 and Zone65a to
                        // null. A later upload of zone 6 then sends them as null dates for
                        // RecordID 15.
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone65 = null;
                            Zone65a = null;
                        }
                        else
                        {
                            Zone65 = new DateTime(2000 + y1, m1, d1);
                            Zone65a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 7)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone75 = null;
                            Zone75a = null;
                        }
                        else
                        {
                            Zone75 = new DateTime(2000 + y1, m1, d1);
                            Zone75a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    break;
                // Record 16 is period 6, the last one. The ids 11..16 match the range
                // PrepareElements generates, so a zone read and a zone write cover the same six
                // periods.
                case 16:
                    if (SELECTED_ZONE == 1)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone16 = null;
                            Zone16a = null;
                        }
                        else
                        {
                            Zone16 = new DateTime(2000 + y1, m1, d1);
                            Zone16a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 2)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone26 = null;
                            Zone26a = null;
                        }
                        else
                        {
                            Zone26 = new DateTime(2000 + y1, m1, d1);
                            Zone26a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 3)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone36 = null;
                            Zone36a = null;
                        }
                        else
                        {
                            Zone36 = new DateTime(2000 + y1, m1, d1);
                            Zone36a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 4)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone46 = null;
                            Zone46a = null;
                        }
                        else
                        {
                            Zone46 = new DateTime(2000 + y1, m1, d1);
                            Zone46a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 5)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone56 = null;
                            Zone56a = null;
                        }
                        else
                        {
                            Zone56 = new DateTime(2000 + y1, m1, d1);
                            Zone56a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 6)
                    {
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone66 = null;
                            Zone66a = null;
                        }
                        else
                        {
                            Zone66 = new DateTime(2000 + y1, m1, d1);
                            Zone66a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    else if (SELECTED_ZONE == 7)
                    {
                        // Zone 7, period 6 is the last pair a reply can reach. It corresponds to
                        // els[6, 5, 0] and els[6, 5, 1], the final row and period of the table.
                        if (y1 == 255 || y2 == 255)
                        {
                            Zone76 = null;
                            Zone76a = null;
                        }
                        else
                        {
                            Zone76 = new DateTime(2000 + y1, m1, d1);
                            Zone76a = new DateTime(2000 + y2, m2, d2);
                        }
                    }
                    // There is no default case, so a record id outside 11..16, such as 10 or 17,
                    // leaves every property unchanged.
                    break;
            }
        }

        /// <summary>
        /// A plain auto-property that raises no change notification, unlike IsEnabled.
        /// </summary>
        public bool IsTabEnabled { get; set; }

        #region Async Methods

        /// <summary>
        /// Reads every period of the given zone from the device. The UI is disabled and the loading
        /// indicator is shown until the request returns. The values themselves arrive through
        /// Device_PrepairedDataEvent.
        /// </summary>
        public async Task DownloadZones(int zone)
        {
            // The notification is raised before any device work is queued, so bound controls show
            // the disabled state for the whole download.
            IsEnabled = false;
            // Removing the handler before adding it keeps exactly one subscription, however many
            // times downloads and uploads are run. Without the removal, each call would add
            // another handler and every reply would be applied repeatedly.
            ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent; ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEvent;
            // Pending device commands are discarded before the new read is queued.
            ApplicationManager.Instance.Device.man.ClearQueue(false);
            // Everything up to the await runs on the caller's thread. For the constructor's call,
            // that includes this StartLoading and the queue clear above.
            ApplicationManager.Instance.StartLoading();

            // The block call runs on a worker thread so the WPF dispatcher stays responsive while
            // the device is queried.
            await Task.Run(() =>
            {
                // The lambda captures the zone argument, so the read targets the zone passed in
                // even if SELECTED_ZONE changes while the worker runs. A fresh HdayBlock is
                // created for each read.
                return new HdayBlock().GetAsync(zone);
            });

            // Reached only after the awaited task completes. If that task fails, the await
            // rethrows, so this StopLoading and the re-enable below do not run.
            ApplicationManager.Instance.StopLoading();
            // This is also the step that finally re-enables the screen after UploadZones2, because
            // that method's own IsEnabled = true is followed at once by this method setting it
            // false.
            IsEnabled = true;
        }

        /// <summary>
        /// Asks the device to clear all periods of a zone. The fields in this model are not changed
        /// by this call. They only reflect the device after a later DownloadZones.
        /// </summary>
        public async Task UploadNullZones(int zone)
        {
            // No StartLoading, IsEnabled change, queue clear or handler subscription happens here,
            // so the screen stays usable while the clear runs.
            await Task.Run(() =>
            {
                // zone is forwarded without a range check against 1..7, so the caller decides
                // which zone is cleared.
                new HdayBlock().Clear(zone);
            });
        }

        /// <summary>
        /// Asks the device to copy the periods of zone src into zone dest. As with clearing, the
        /// shown fields stay as they were until the next download.
        /// </summary>
        public async Task UploadCopiedZone(int src, int dest)
        {
            // Like UploadNullZones, this leaves the loading indicator, IsEnabled and the event
            // subscription as they are.
            await Task.Run(() =>
            {
                // The source comes first, so copying zone 2 into zone 5 is Copy(2, 5).
                new HdayBlock().Copy(src, dest);
            });
        }

        /// <summary>
        /// Writes the six periods of a zone to the device, then reads them back. After the
        /// read-back, the fields show what the device actually stored rather than what was typed.
        /// </summary>
        public async Task UploadZones2(int zone)
        {
            // The handler is registered before writing, so replies that come in during the upload
            // are handled. Removing it first keeps a single subscription.
            ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent; ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEvent;
            // StartLoading precedes IsEnabled = false here, the reverse of the order in
            // DownloadZones. Both are in place before any element is written.
            ApplicationManager.Instance.StartLoading();
            IsEnabled = false;
            // PrepareElements fills this list with exactly six items, RecordID 11 through 16, so
            // the loop below performs six writes.
            List<DateResponseModel> elements = new List<DateResponseModel>();

            // This captures the property values at this moment. Edits made while the upload runs
            // are not part of it.
            PrepareElements(zone, elements);

            // Elements are sent one after another, with each write awaited before the next starts.
            // The periods therefore reach the device in record order 11..16.
            foreach (DateResponseModel el in elements)
            {
                // Each Task.Run is awaited inside the loop, so only one SetElement call runs at a
                // time and the writes never overlap.
                await Task.Run(() =>
                {
                    // In C#, each foreach iteration declares its own el, so this lambda captures
                    // the current element even though it runs on a worker thread.
                    new HdayBlock().SetElement(el);
                });
            }

            // IsEnabled is set back to true here, but the DownloadZones call below sets it false
            // again until the read-back finishes.
            IsEnabled = true;
            // StopLoading here is followed at once by StartLoading inside DownloadZones, so the
            // indicator is switched off and on again between the write and the read-back.
            ApplicationManager.Instance.StopLoading();

            // The same zone is read back. Its replies reach the properties only if SELECTED_ZONE
            // still equals that zone, otherwise the read-back changes nothing on this model.
            await DownloadZones(zone);
        }

        /// <summary>
        /// Builds six DateResponseModel items for a zone, with record ids 11..16. Each item carries
        /// the start and resume dates of one period, and null means the period is unset. zone must
        /// be 1..7, or the els lookup throws IndexOutOfRangeException.
        /// </summary>
        private void PrepareElements(int zone, List<DateResponseModel> elements)
        {
            // The table is rebuilt before use, so edits made through the properties since the last
            // upload are included in what gets sent.
            PrepareTable();
            // The loop runs i = 11..16, and i - 11 gives the period index 0..5. For example, zone
            // 2 with i = 13 reads els[1, 2, *], which is zone23 and zone23a.
            for (int i = 11; i < 17; i++)
            {
                // Example: for zone 4, the six items carry applicationId 4 and RecordID 11..16.
                // The first holds zone41 and zone41a, and the last holds zone46 and zone46a.
                elements.Add(new DateResponseModel()
                {
                    applicationId = zone,
                    cType = CommandTypeEnum.GET_HTIME,
                    RecordID = i,
                    startDate = els[zone - 1, i - 11, 0],
                    resumeDate = els[zone - 1, i - 11, 1]
                });
            }
        }
        #endregion

        /// <summary>
        /// Copies every field into a fresh 7 x 6 x 2 table, so PrepareElements can address periods
        /// by index instead of by name. Index 0 holds the start date and index 1 holds the resume
        /// date.
        /// </summary>
        private void PrepareTable()
        {
            // A new array is allocated on every call, so an earlier snapshot is never reused.
            els = new DateTime?[7, 6, 2];
            // Row 0 is zone 1. The second index is the period minus one and the third picks the
            // start (0) or the resume (1), so zone13a lands at els[0, 2, 1].
            els[0, 0, 0] = zone11; els[0, 0, 1] = zone11a;
            els[0, 1, 0] = zone12; els[0, 1, 1] = zone12a;
            els[0, 2, 0] = zone13; els[0, 2, 1] = zone13a;
            els[0, 3, 0] = zone14; els[0, 3, 1] = zone14a;
            els[0, 4, 0] = zone15; els[0, 4, 1] = zone15a;
            els[0, 5, 0] = zone16; els[0, 5, 1] = zone16a;

            // Row 1 is zone 2. When zone 2 is uploaded, the item with RecordID 14 takes els[1, 3,
            // 0] and els[1, 3, 1], which are zone24 and zone24a.
            els[1, 0, 0] = zone21; els[1, 0, 1] = zone21a;
            els[1, 1, 0] = zone22; els[1, 1, 1] = zone22a;
            els[1, 2, 0] = zone23; els[1, 2, 1] = zone23a;
            els[1, 3, 0] = zone24; els[1, 3, 1] = zone24a;
            els[1, 4, 0] = zone25; els[1, 4, 1] = zone25a;
            els[1, 5, 0] = zone26; els[1, 5, 1] = zone26a;

            // Row 2 is zone 3. The fields are read directly rather than through the properties, so
            // filling the table raises no change notifications.
            els[2, 0, 0] = zone31; els[2, 0, 1] = zone31a;
            els[2, 1, 0] = zone32; els[2, 1, 1] = zone32a;
            els[2, 2, 0] = zone33; els[2, 2, 1] = zone33a;
            els[2, 3, 0] = zone34; els[2, 3, 1] = zone34a;
            els[2, 4, 0] = zone35; els[2, 4, 1] = zone35a;
            els[2, 5, 0] = zone36; els[2, 5, 1] = zone36a;

            // Row 3 is zone 4. A null field is copied as null, and PrepareElements hands it on
            // unchanged as an unset start or resume date.
            els[3, 0, 0] = zone41; els[3, 0, 1] = zone41a;
            els[3, 1, 0] = zone42; els[3, 1, 1] = zone42a;
            els[3, 2, 0] = zone43; els[3, 2, 1] = zone43a;
            els[3, 3, 0] = zone44; els[3, 3, 1] = zone44a;
            els[3, 4, 0] = zone45; els[3, 4, 1] = zone45a;
            els[3, 5, 0] = zone46; els[3, 5, 1] = zone46a;

            // Row 4 is zone 5, with twelve values in all: six periods, each with a start and a
            // resume.
            els[4, 0, 0] = zone51; els[4, 0, 1] = zone51a;
            els[4, 1, 0] = zone52; els[4, 1, 1] = zone52a;
            els[4, 2, 0] = zone53; els[4, 2, 1] = zone53a;
            els[4, 3, 0] = zone54; els[4, 3, 1] = zone54a;
            els[4, 4, 0] = zone55; els[4, 4, 1] = zone55a;
            els[4, 5, 0] = zone56; els[4, 5, 1] = zone56a;

            // Row 5 is zone 6. All seven rows are filled on each call, even though one upload uses
            // a single row.
            els[5, 0, 0] = zone61; els[5, 0, 1] = zone61a;
            els[5, 1, 0] = zone62; els[5, 1, 1] = zone62a;
            els[5, 2, 0] = zone63; els[5, 2, 1] = zone63a;
            els[5, 3, 0] = zone64; els[5, 3, 1] = zone64a;
            els[5, 4, 0] = zone65; els[5, 4, 1] = zone65a;
            els[5, 5, 0] = zone66; els[5, 5, 1] = zone66a;

            // Row 6 is zone 7, the last row, which PrepareElements reaches with zone - 1 = 6.
            els[6, 0, 0] = zone71; els[6, 0, 1] = zone71a;
            els[6, 1, 0] = zone72; els[6, 1, 1] = zone72a;
            els[6, 2, 0] = zone73; els[6, 2, 1] = zone73a;
            els[6, 3, 0] = zone74; els[6, 3, 1] = zone74a;
            els[6, 4, 0] = zone75; els[6, 4, 1] = zone75a;
            els[6, 5, 0] = zone76; els[6, 5, 1] = zone76a;
        }

        /// <summary>
        /// Each ZoneXY and ZoneXYa property wraps its field and raises PropertyChanged with its own
        /// name on every set, even when the value is unchanged. The string passed must match the
        /// property name exactly, or bindings will not refresh.
        /// </summary>
        public DateTime? Zone11
        {
            // Returns the stored value as is. Null means either the device reported the period as
            // unset or no reply for it has been applied yet.
            get
            {
                return zone11;
            }

            // Setting a value here changes only the model. The device keeps its own value until
            // UploadZones2 sends this zone, and the download that follows replaces this value with
            // what the device returns.
            set
            {
                // The field is written before the notification, so a listener that reads Zone11
                // during PropertyChanged sees the new date.
                zone11 = value;
                OnPropertyChanged("Zone11");
            }
        }

        /// <summary>
        /// This is the resume half of period 1 in zone 1. PrepareTable puts it at els[0, 0, 1], and
        /// PrepareElements sends it as the resumeDate of RecordID 11.
        /// </summary>
        public DateTime? Zone11a
        {
            get
            {
                return zone11a;
            }

            // No check ties this value to Zone11. A resume date earlier than the start, or a
            // resume with no start, is stored and later uploaded as given.
            set
            {
                zone11a = value;
                OnPropertyChanged("Zone11a");
            }
        }

        public DateTime? Zone12
        {
            get
            {
                return zone12;
            }

            set
            {
                zone12 = value;
                OnPropertyChanged("Zone12");
            }
        }

        public DateTime? Zone12a
        {
            get
            {
                return zone12a;
            }

            set
            {
                zone12a = value;
                OnPropertyChanged("Zone12a");
            }
        }

        public DateTime? Zone13
        {
            get
            {
                return zone13;
            }

            set
            {
                zone13 = value;
                OnPropertyChanged("Zone13");
            }
        }

        public DateTime? Zone13a
        {
            get
            {
                return zone13a;
            }

            set
            {
                zone13a = value;
                OnPropertyChanged("Zone13a");
            }
        }

        public DateTime? Zone14
        {
            get
            {
                return zone14;
            }

            set
            {
                zone14 = value;
                OnPropertyChanged("Zone14");
            }
        }

        public DateTime? Zone14a
        {
            get
            {
                return zone14a;
            }

            set
            {
                zone14a = value;
                OnPropertyChanged("Zone14a");
            }
        }

        public DateTime? Zone15
        {
            get
            {
                return zone15;
            }

            set
            {
                zone15 = value;
                OnPropertyChanged("Zone15");
            }
        }

        public DateTime? Zone15a
        {
            get
            {
                return zone15a;
            }

            set
            {
                zone15a = value;
                OnPropertyChanged("Zone15a");
            }
        }

        /// <summary>
        /// This is period 6 of zone 1. Record 16 from the device writes it, and PrepareTable stores
        /// it at els[0, 5, 0].
        /// </summary>
        public DateTime? Zone16
        {
            get
            {
                return zone16;
            }

            set
            {
                zone16 = value;
                OnPropertyChanged("Zone16");
            }
        }

        public DateTime? Zone16a
        {
            get
            {
                return zone16a;
            }

            set
            {
                zone16a = value;
                OnPropertyChanged("Zone16a");
            }
        }

        /// <summary>
        /// Zone31 is written by case 11 when SELECTED_ZONE is 3 and is copied to els[2, 0, 0] for
        /// uploads.
        /// </summary>
        public DateTime? Zone31
        {
            get
            {
                return zone31;
            }

            set
            {
                zone31 = value;
                OnPropertyChanged("Zone31");
            }
        }

        public DateTime? Zone31a
        {
            get
            {
                return zone31a;
            }

            set
            {
                zone31a = value;
                OnPropertyChanged("Zone31a");
            }
        }

        public DateTime? Zone32
        {
            get
            {
                return zone32;
            }

            set
            {
                zone32 = value;
                OnPropertyChanged("Zone32");
            }
        }

        public DateTime? Zone32a
        {
            get
            {
                return zone32a;
            }

            set
            {
                zone32a = value;
                OnPropertyChanged("Zone32a");
            }
        }

        public DateTime? Zone33
        {
            get
            {
                return zone33;
            }

            set
            {
                zone33 = value;
                OnPropertyChanged("Zone33");
            }
        }

        public DateTime? Zone33a
        {
            get
            {
                return zone33a;
            }

            set
            {
                zone33a = value;
                OnPropertyChanged("Zone33a");
            }
        }

        /// <summary>
        /// Zone34 is filled by record 14 while SELECTED_ZONE is 3 and is copied to els[2, 3, 0].
        /// Uploading zone 3 sends it as the startDate of RecordID 14.
        /// </summary>
        public DateTime? Zone34
        {
            get
            {
                return zone34;
            }

            set
            {
                zone34 = value;
                OnPropertyChanged("Zone34");
            }
        }

        public DateTime? Zone34a
        {
            get
            {
                return zone34a;
            }

            set
            {
                zone34a = value;
                OnPropertyChanged("Zone34a");
            }
        }

        public DateTime? Zone35
        {
            get
            {
                return zone35;
            }

            set
            {
                zone35 = value;
                OnPropertyChanged("Zone35");
            }
        }

        public DateTime? Zone35a
        {
            get
            {
                return zone35a;
            }

            set
            {
                zone35a = value;
                OnPropertyChanged("Zone35a");
            }
        }

        public DateTime? Zone36
        {
            get
            {
                return zone36;
            }

            set
            {
                zone36 = value;
                OnPropertyChanged("Zone36");
            }
        }

        public DateTime? Zone36a
        {
            get
            {
                return zone36a;
            }

            set
            {
                zone36a = value;
                OnPropertyChanged("Zone36a");
            }
        }

        /// <summary>
        /// Zone 2 properties follow zone 3 in this class. The order does not matter, because every
        /// property is named explicitly wherever it is used.
        /// </summary>
        public DateTime? Zone21
        {
            get
            {
                return zone21;
            }

            set
            {
                zone21 = value;
                OnPropertyChanged("Zone21");
            }
        }

        public DateTime? Zone21a
        {
            get
            {
                return zone21a;
            }

            set
            {
                zone21a = value;
                OnPropertyChanged("Zone21a");
            }
        }

        public DateTime? Zone22
        {
            get
            {
                return zone22;
            }

            set
            {
                zone22 = value;
                OnPropertyChanged("Zone22");
            }
        }

        public DateTime? Zone22a
        {
            get
            {
                return zone22a;
            }

            set
            {
                zone22a = value;
                OnPropertyChanged("Zone22a");
            }
        }

        public DateTime? Zone23
        {
            get
            {
                return zone23;
            }

            set
            {
                zone23 = value;
                OnPropertyChanged("Zone23");
            }
        }

        public DateTime? Zone23a
        {
            get
            {
                return zone23a;
            }

            set
            {
                zone23a = value;
                OnPropertyChanged("Zone23a");
            }
        }

        public DateTime? Zone24
        {
            get
            {
                return zone24;
            }

            set
            {
                zone24 = value;
                OnPropertyChanged("Zone24");
            }
        }

        public DateTime? Zone24a
        {
            get
            {
                return zone24a;
            }

            set
            {
                zone24a = value;
                OnPropertyChanged("Zone24a");
            }
        }

        public DateTime? Zone25
        {
            get
            {
                return zone25;
            }

            set
            {
                zone25 = value;
                OnPropertyChanged("Zone25");
            }
        }

        public DateTime? Zone25a
        {
            get
            {
                return zone25a;
            }

            set
            {
                zone25a = value;
                OnPropertyChanged("Zone25a");
            }
        }

        public DateTime? Zone26
        {
            get
            {
                return zone26;
            }

            set
            {
                zone26 = value;
                OnPropertyChanged("Zone26");
            }
        }

        public DateTime? Zone26a
        {
            get
            {
                return zone26a;
            }

            set
            {
                zone26a = value;
                OnPropertyChanged("Zone26a");
            }
        }

        /// <summary>
        /// Zone41 receives record 11 when SELECTED_ZONE is 4. In an upload of zone 4, it goes out
        /// as the startDate of RecordID 11.
        /// </summary>
        public DateTime? Zone41
        {
            get
            {
                return zone41;
            }

            set
            {
                zone41 = value;
                OnPropertyChanged("Zone41");
            }
        }

        public DateTime? Zone41a
        {
            get
            {
                return zone41a;
            }

            set
            {
                zone41a = value;
                OnPropertyChanged("Zone41a");
            }
        }

        public DateTime? Zone42
        {
            get
            {
                return zone42;
            }

            set
            {
                zone42 = value;
                OnPropertyChanged("Zone42");
            }
        }

        public DateTime? Zone42a
        {
            get
            {
                return zone42a;
            }

            set
            {
                zone42a = value;
                OnPropertyChanged("Zone42a");
            }
        }

        public DateTime? Zone43
        {
            get
            {
                return zone43;
            }

            set
            {
                zone43 = value;
                OnPropertyChanged("Zone43");
            }
        }

        public DateTime? Zone43a
        {
            get
            {
                return zone43a;
            }

            set
            {
                zone43a = value;
                OnPropertyChanged("Zone43a");
            }
        }

        public DateTime? Zone44
        {
            get
            {
                return zone44;
            }

            set
            {
                zone44 = value;
                OnPropertyChanged("Zone44");
            }
        }

        public DateTime? Zone44a
        {
            get
            {
                return zone44a;
            }

            set
            {
                zone44a = value;
                OnPropertyChanged("Zone44a");
            }
        }

        public DateTime? Zone45
        {
            get
            {
                return zone45;
            }

            set
            {
                zone45 = value;
                OnPropertyChanged("Zone45");
            }
        }

        public DateTime? Zone45a
        {
            get
            {
                return zone45a;
            }

            set
            {
                zone45a = value;
                OnPropertyChanged("Zone45a");
            }
        }

        public DateTime? Zone46
        {
            get
            {
                return zone46;
            }

            set
            {
                zone46 = value;
                OnPropertyChanged("Zone46");
            }
        }

        public DateTime? Zone46a
        {
            get
            {
                return zone46a;
            }

            set
            {
                zone46a = value;
                OnPropertyChanged("Zone46a");
            }
        }

        /// <summary>
        /// Zone51 and Zone51a are both set when a zone 5 reply for record 11 arrives, so a view
        /// bound to them receives two notifications for each reply.
        /// </summary>
        public DateTime? Zone51
        {
            get
            {
                return zone51;
            }

            set
            {
                zone51 = value;
                OnPropertyChanged("Zone51");
            }
        }

        public DateTime? Zone51a
        {
            get
            {
                return zone51a;
            }

            set
            {
                zone51a = value;
                OnPropertyChanged("Zone51a");
            }
        }

        public DateTime? Zone52
        {
            get
            {
                return zone52;
            }

            set
            {
                zone52 = value;
                OnPropertyChanged("Zone52");
            }
        }

        public DateTime? Zone52a
        {
            get
            {
                return zone52a;
            }

            set
            {
                zone52a = value;
                OnPropertyChanged("Zone52a");
            }
        }

        public DateTime? Zone53
        {
            get
            {
                return zone53;
            }

            set
            {
                zone53 = value;
                OnPropertyChanged("Zone53");
            }
        }

        public DateTime? Zone53a
        {
            get
            {
                return zone53a;
            }

            set
            {
                zone53a = value;
                OnPropertyChanged("Zone53a");
            }
        }

        public DateTime? Zone54
        {
            get
            {
                return zone54;
            }

            set
            {
                zone54 = value;
                OnPropertyChanged("Zone54");
            }
        }

        public DateTime? Zone54a
        {
            get
            {
                return zone54a;
            }

            set
            {
                zone54a = value;
                OnPropertyChanged("Zone54a");
            }
        }

        public DateTime? Zone55
        {
            get
            {
                return zone55;
            }

            set
            {
                zone55 = value;
                OnPropertyChanged("Zone55");
            }
        }

        public DateTime? Zone55a
        {
            get
            {
                return zone55a;
            }

            set
            {
                zone55a = value;
                OnPropertyChanged("Zone55a");
            }
        }

        public DateTime? Zone56
        {
            get
            {
                return zone56;
            }

            set
            {
                zone56 = value;
                OnPropertyChanged("Zone56");
            }
        }

        public DateTime? Zone56a
        {
            get
            {
                return zone56a;
            }

            set
            {
                zone56a = value;
                OnPropertyChanged("Zone56a");
            }
        }

        /// <summary>
        /// Zone 6 properties are refreshed from the device only while SELECTED_ZONE is 6. Replies
        /// tagged with another zone leave them as they were.
        /// </summary>
        public DateTime? Zone61
        {
            get
            {
                return zone61;
            }

            set
            {
                zone61 = value;
                OnPropertyChanged("Zone61");
            }
        }

        public DateTime? Zone61a
        {
            get
            {
                return zone61a;
            }

            set
            {
                zone61a = value;
                OnPropertyChanged("Zone61a");
            }
        }

        public DateTime? Zone62
        {
            get
            {
                return zone62;
            }

            set
            {
                zone62 = value;
                OnPropertyChanged("Zone62");
            }
        }

        public DateTime? Zone62a
        {
            get
            {
                return zone62a;
            }

            set
            {
                zone62a = value;
                OnPropertyChanged("Zone62a");
            }
        }

        public DateTime? Zone63
        {
            get
            {
                return zone63;
            }

            set
            {
                zone63 = value;
                OnPropertyChanged("Zone63");
            }
        }

        public DateTime? Zone63a
        {
            get
            {
                return zone63a;
            }

            set
            {
                zone63a = value;
                OnPropertyChanged("Zone63a");
            }
        }

        public DateTime? Zone64
        {
            get
            {
                return zone64;
            }

            set
            {
                zone64 = value;
                OnPropertyChanged("Zone64");
            }
        }

        public DateTime? Zone64a
        {
            get
            {
                return zone64a;
            }

            set
            {
                zone64a = value;
                OnPropertyChanged("Zone64a");
            }
        }

        public DateTime? Zone65
        {
            get
            {
                return zone65;
            }

            set
            {
                zone65 = value;
                OnPropertyChanged("Zone65");
            }
        }

        public DateTime? Zone65a
        {
            get
            {
                return zone65a;
            }

            set
            {
                zone65a = value;
                OnPropertyChanged("Zone65a");
            }
        }

        public DateTime? Zone66
        {
            get
            {
                return zone66;
            }

            set
            {
                zone66 = value;
                OnPropertyChanged("Zone66");
            }
        }

        public DateTime? Zone66a
        {
            get
            {
                return zone66a;
            }

            set
            {
                zone66a = value;
                OnPropertyChanged("Zone66a");
            }
        }

        /// <summary>
        /// Zone71 is the first property of the last zone. It is backed by els row 6 and is filled
        /// from record 11 when SELECTED_ZONE is 7.
        /// </summary>
        public DateTime? Zone71
        {
            get
            {
                return zone71;
            }

            set
            {
                zone71 = value;
                OnPropertyChanged("Zone71");
            }
        }

        public DateTime? Zone71a
        {
            get
            {
                return zone71a;
            }

            set
            {
                zone71a = value;
                OnPropertyChanged("Zone71a");
            }
        }

        public DateTime? Zone72
        {
            get
            {
                return zone72;
            }

            set
            {
                zone72 = value;
                OnPropertyChanged("Zone72");
            }
        }

        public DateTime? Zone72a
        {
            get
            {
                return zone72a;
            }

            set
            {
                zone72a = value;
                OnPropertyChanged("Zone72a");
            }
        }

        public DateTime? Zone73
        {
            get
            {
                return zone73;
            }

            set
            {
                zone73 = value;
                OnPropertyChanged("Zone73");
            }
        }

        public DateTime? Zone73a
        {
            get
            {
                return zone73a;
            }

            set
            {
                zone73a = value;
                OnPropertyChanged("Zone73a");
            }
        }

        /// <summary>
        /// Zone74 maps to record 14 of zone 7 and to els[6, 3, 0].
        /// </summary>
        public DateTime? Zone74
        {
            get
            {
                return zone74;
            }

            set
            {
                zone74 = value;
                OnPropertyChanged("Zone74");
            }
        }

        public DateTime? Zone74a
        {
            get
            {
                return zone74a;
            }

            set
            {
                zone74a = value;
                OnPropertyChanged("Zone74a");
            }
        }

        public DateTime? Zone75
        {
            get
            {
                return zone75;
            }

            set
            {
                zone75 = value;
                OnPropertyChanged("Zone75");
            }
        }

        public DateTime? Zone75a
        {
            get
            {
                return zone75a;
            }

            set
            {
                zone75a = value;
                OnPropertyChanged("Zone75a");
            }
        }

        public DateTime? Zone76
        {
            get
            {
                return zone76;
            }

            set
            {
                zone76 = value;
                OnPropertyChanged("Zone76");
            }
        }

        /// <summary>
        /// Zone76a is the final slot, the resume date of period 6 in zone 7. It maps to els[6, 5,
        /// 1] and to the resumeDate of RecordID 16 in an upload of zone 7.
        /// </summary>
        public DateTime? Zone76a
        {
            get
            {
                return zone76a;
            }

            set
            {
                zone76a = value;
                OnPropertyChanged("Zone76a");
            }
        }
        #endregion
    }
}

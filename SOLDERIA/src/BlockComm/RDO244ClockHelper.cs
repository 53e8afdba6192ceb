/*
 * Converts between the data point ids of the RDO244 weekly schedules and a day number with a slot
 * position. DayZoneToDataPointID goes from day 21–27, position 1–6 and zone to an id.
 * DataPointIDToDayAndPosition goes back from an id to day and position, but not the zone. Within
 * each zone the ids follow base + 10 × (day − 21) + (position − 1), with base 400 for DHWCircuit,
 * 470 for CircuitA and 610 for FreeCircuit. Both methods give 0 for input they do not recognise
 * and keep no state.
 */
namespace SOLDERIA.BlockComm
{
    /// <summary>
    /// Holds no fields; both members are static, so callers never need an instance.
    /// </summary>
    public class RDO244ClockHelper
    {
        /// <summary>
        /// Gets DataPointID corresponds to absolute time ON point
        /// </summary>
        /// <param name="day">Day as defined in ProgramDayCircuit enum</param>
        /// <param name="position">Item number, integer in range of 1-6</param>
        /// <returns></returns>
        public static int DayZoneToDataPointID(int day, int position, ZoneType zone)
        {
            // A position outside 1–6 returns 0, the same value callers receive for every input
            // that has no id.
            if (position < 1 || position > 6)
                return 0;
            // Day numbers run from 21 to 27, the same numbers FreeTimeBlock uses for its seven day
            // records; anything else returns 0.
            if (day < 21 || day > 27)
                return 0;

            #region DHW
            // DHWCircuit ids start at 400: day 24 position 3 gives 400 + 30 + 2 = 432.
            if (zone == ZoneType.DHWCircuit)
            {
                #region DHW Monday
                // Day 21 takes ids 400–405, the lowest in the table.
                if (day == 21)
                {
                    // Positions map to consecutive ids, position 1 taking the day's base.
                    if (position == 1)
                        return 400;
                    if (position == 2)
                        return 401;
                    if (position == 3)
                        return 402;
                    if (position == 4)
                        return 403;
                    if (position == 5)
                        return 404;
                    // Position 6 is the last slot, so no day uses the ids ending in 6 to 9.
                    if (position == 6)
                        return 405;
                }
                #endregion

                #region DHW Tuesday
                // Day 22 starts ten higher, at 410, and runs to 415.
                if (day == 22)
                {
                    if (position == 1)
                        return 410;
                    if (position == 2)
                        return 411;
                    if (position == 3)
                        return 412;
                    if (position == 4)
                        return 413;
                    if (position == 5)
                        return 414;
                    if (position == 6)
                        return 415;
                }
                #endregion

                #region DHW Wednesday
                // Day 23 takes 420–425.
                if (day == 23)
                {
                    if (position == 1)
                        return 420;
                    if (position == 2)
                        return 421;
                    if (position == 3)
                        return 422;
                    if (position == 4)
                        return 423;
                    if (position == 5)
                        return 424;
                    if (position == 6)
                        return 425;
                }
                #endregion

                #region DHW Thursday
                // Day 24 takes 430–435.
                if (day == 24)
                {
                    if (position == 1)
                        return 430;
                    if (position == 2)
                        return 431;
                    if (position == 3)
                        return 432;
                    if (position == 4)
                        return 433;
                    if (position == 5)
                        return 434;
                    if (position == 6)
                        return 435;
                }
                #endregion

                #region DHW Friday
                // Day 25 takes 440–445.
                if (day == 25)
                {
                    if (position == 1)
                        return 440;
                    if (position == 2)
                        return 441;
                    if (position == 3)
                        return 442;
                    if (position == 4)
                        return 443;
                    if (position == 5)
                        return 444;
                    if (position == 6)
                        return 445;
                }
                #endregion

                #region DHW Saturday
                // Day 26 takes 450–455.
                if (day == 26)
                {
                    if (position == 1)
                        return 450;
                    if (position == 2)
                        return 451;
                    if (position == 3)
                        return 452;
                    if (position == 4)
                        return 453;
                    if (position == 5)
                        return 454;
                    if (position == 6)
                        return 455;
                }
                #endregion

                #region DHW Sunday
                // Day 27 takes 460–465, the highest DHWCircuit ids.
                if (day == 27)
                {
                    if (position == 1)
                        return 460;
                    if (position == 2)
                        return 461;
                    if (position == 3)
                        return 462;
                    if (position == 4)
                        return 463;
                    if (position == 5)
                        return 464;
                    if (position == 6)
                        return 465;
                }
                #endregion
            }
            #endregion

            #region a
            // CircuitA ids start at 470, the next ten after the DHW block: day 27 position 6 gives
            // 470 + 60 + 5 = 535.
            if (zone == ZoneType.CircuitA)
            {
                #region a Monday
                // Day 21 takes 470–475.
                if (day == 21)
                {
                    if (position == 1)
                        return 470;
                    if (position == 2)
                        return 471;
                    if (position == 3)
                        return 472;
                    if (position == 4)
                        return 473;
                    if (position == 5)
                        return 474;
                    if (position == 6)
                        return 475;
                }
                #endregion

                #region a Tuesday
                // Day 22 takes 480–485.
                if (day == 22)
                {
                    if (position == 1)
                        return 480;
                    if (position == 2)
                        return 481;
                    if (position == 3)
                        return 482;
                    if (position == 4)
                        return 483;
                    if (position == 5)
                        return 484;
                    if (position == 6)
                        return 485;
                }
                #endregion

                #region a Wednesday
                // Day 23 takes 490–495.
                if (day == 23)
                {
                    if (position == 1)
                        return 490;
                    if (position == 2)
                        return 491;
                    if (position == 3)
                        return 492;
                    if (position == 4)
                        return 493;
                    if (position == 5)
                        return 494;
                    if (position == 6)
                        return 495;
                }
                #endregion

                #region a Thursday
                // Day 24 takes 500–505.
                if (day == 24)
                {
                    if (position == 1)
                        return 500;
                    if (position == 2)
                        return 501;
                    if (position == 3)
                        return 502;
                    if (position == 4)
                        return 503;
                    if (position == 5)
                        return 504;
                    if (position == 6)
                        return 505;
                }
                #endregion

                #region a Friday
                // Day 25 takes 510–515.
                if (day == 25)
                {
                    if (position == 1)
                        return 510;
                    if (position == 2)
                        return 511;
                    if (position == 3)
                        return 512;
                    if (position == 4)
                        return 513;
                    if (position == 5)
                        return 514;
                    if (position == 6)
                        return 515;
                }
                #endregion

                #region a Saturday
                // Day 26 takes 520–525.
                if (day == 26)
                {
                    if (position == 1)
                        return 520;
                    if (position == 2)
                        return 521;
                    if (position == 3)
                        return 522;
                    if (position == 4)
                        return 523;
                    if (position == 5)
                        return 524;
                    if (position == 6)
                        return 525;
                }
                #endregion

                #region a Sunday
                // Day 27 takes 530–535, the highest CircuitA ids.
                if (day == 27)
                {
                    if (position == 1)
                        return 530;
                    if (position == 2)
                        return 531;
                    if (position == 3)
                        return 532;
                    if (position == 4)
                        return 533;
                    if (position == 5)
                        return 534;
                    if (position == 6)
                        return 535;
                }
                #endregion
            #endregion
            }

            #region Free
            // FreeCircuit ids start at 610, so 540 to 609 are never returned: day 23 position 4
            // gives 610 + 20 + 3 = 633.
            if (zone == ZoneType.FreeCircuit)
            {
                #region Monday
                // Day 21 takes 610–615.
                if (day == 21)
                {
                    if (position == 1)
                        return 610;
                    if (position == 2)
                        return 611;
                    if (position == 3)
                        return 612;
                    if (position == 4)
                        return 613;
                    if (position == 5)
                        return 614;
                    if (position == 6)
                        return 615;
                }
                #endregion

                #region Tuesday
                // Day 22 takes 620–625.
                if (day == 22)
                {
                    if (position == 1)
                        return 620;
                    if (position == 2)
                        return 621;
                    if (position == 3)
                        return 622;
                    if (position == 4)
                        return 623;
                    if (position == 5)
                        return 624;
                    if (position == 6)
                        return 625;
                }
                #endregion

                #region Wednesday
                // Day 23 takes 630–635.
                if (day == 23)
                {
                    if (position == 1)
                        return 630;
                    if (position == 2)
                        return 631;
                    if (position == 3)
                        return 632;
                    if (position == 4)
                        return 633;
                    if (position == 5)
                        return 634;
                    if (position == 6)
                        return 635;
                }
                #endregion

                #region Thursday
                // Day 24 takes 640–645.
                if (day == 24)
                {
                    if (position == 1)
                        return 640;
                    if (position == 2)
                        return 641;
                    if (position == 3)
                        return 642;
                    if (position == 4)
                        return 643;
                    if (position == 5)
                        return 644;
                    if (position == 6)
                        return 645;
                }
                #endregion

                #region Friday
                // Day 25 takes 650–655.
                if (day == 25)
                {
                    if (position == 1)
                        return 650;
                    if (position == 2)
                        return 651;
                    if (position == 3)
                        return 652;
                    if (position == 4)
                        return 653;
                    if (position == 5)
                        return 654;
                    if (position == 6)
                        return 655;
                }
                #endregion

                #region Saturday
                // Day 26 takes 660–665.
                if (day == 26)
                {
                    if (position == 1)
                        return 660;
                    if (position == 2)
                        return 661;
                    if (position == 3)
                        return 662;
                    if (position == 4)
                        return 663;
                    if (position == 5)
                        return 664;
                    if (position == 6)
                        return 665;
                }
                #endregion

                #region Sunday
                // Day 27 takes 670–675, the highest id this method returns and the upper bound
                // FreeTimeBlock filters on.
                if (day == 27)
                {
                    if (position == 1)
                        return 670;
                    if (position == 2)
                        return 671;
                    if (position == 3)
                        return 672;
                    if (position == 4)
                        return 673;
                    if (position == 5)
                        return 674;
                    if (position == 6)
                        return 675;
                }
                #endregion
            }
            #endregion

            // Reached when zone is none of the three handled values; even with a valid day and
            // position the result is then 0.
            return 0;
        }

        /// <summary>
        /// Inverse of DayZoneToDataPointID across all three zones at once. Each test matches the
        /// three ids that share a day and position, so 422, 492 and 632 all give day 23, position
        /// 3. The zone therefore has to be known by the caller.
        /// </summary>
        public static void DataPointIDToDayAndPosition(int dataPointId, out int day, out int position)
        {
            #region a
            // Day 21 position 1 in CircuitA, FreeCircuit and DHWCircuit order; later tests keep
            // that order.
            if (dataPointId == 470 || dataPointId == 610 || dataPointId == 400)
            {
                day = 21;
                position = 1;
                return;
            }
            // Each later position adds one to all three ids: 471, 611 and 401 give position 2.
            if (dataPointId == 471 || dataPointId == 611 || dataPointId == 401)
            {
                day = 21;
                position = 2;
                return;
            }
            if (dataPointId == 472 || dataPointId == 612 || dataPointId == 402)
            {
                day = 21;
                position = 3;
                return;
            }
            if (dataPointId == 473 || dataPointId == 613 || dataPointId == 403)
            {
                day = 21;
                position = 4;
                return;
            }
            if (dataPointId == 474 || dataPointId == 614 || dataPointId == 404)
            {
                day = 21;
                position = 5;
                return;
            }
            // 475, 615 and 405 are the last day-21 ids.
            if (dataPointId == 475 || dataPointId == 615 || dataPointId == 405)
            {
                day = 21;
                position = 6;
                return;
            }
            #endregion

            #region b
            // Day 22 ids are the day-21 ids plus ten: 480, 620 and 410 give position 1.
            if (dataPointId == 480 || dataPointId == 620 || dataPointId == 410)
            {
                day = 22;
                position = 1;
                return;
            }
            if (dataPointId == 481 || dataPointId == 621 || dataPointId == 411)
            {
                day = 22;
                position = 2;
                return;
            }
            if (dataPointId == 482 || dataPointId == 622 || dataPointId == 412)
            {
                day = 22;
                position = 3;
                return;
            }
            if (dataPointId == 483 || dataPointId == 623 || dataPointId == 413)
            {
                day = 22;
                position = 4;
                return;
            }
            if (dataPointId == 484 || dataPointId == 624 || dataPointId == 414)
            {
                day = 22;
                position = 5;
                return;
            }
            // Position 6 of day 22 is 485, 625 or 415.
            if (dataPointId == 485 || dataPointId == 625 || dataPointId == 415)
            {
                day = 22;
                position = 6;
                return;
            }
            #endregion

            #region c
            // Day 23 ids: 490–495, 630–635 and 420–425.
            if (dataPointId == 490 || dataPointId == 630 || dataPointId == 420)
            {
                day = 23;
                position = 1;
                return;
            }
            if (dataPointId == 491 || dataPointId == 631 || dataPointId == 421)
            {
                day = 23;
                position = 2;
                return;
            }
            if (dataPointId == 492 || dataPointId == 632 || dataPointId == 422)
            {
                day = 23;
                position = 3;
                return;
            }
            if (dataPointId == 493 || dataPointId == 633 || dataPointId == 423)
            {
                day = 23;
                position = 4;
                return;
            }
            if (dataPointId == 494 || dataPointId == 634 || dataPointId == 424)
            {
                day = 23;
                position = 5;
                return;
            }
            // 495, 635 and 425 close day 23.
            if (dataPointId == 495 || dataPointId == 635 || dataPointId == 425)
            {
                day = 23;
                position = 6;
                return;
            }
            #endregion

            #region d
            // Day 24 ids: 500–505, 640–645 and 430–435.
            if (dataPointId == 500 || dataPointId == 640 || dataPointId == 430)
            {
                day = 24;
                position = 1;
                return;
            }
            if (dataPointId == 501 || dataPointId == 641 || dataPointId == 431)
            {
                day = 24;
                position = 2;
                return;
            }
            if (dataPointId == 502 || dataPointId == 642 || dataPointId == 432)
            {
                day = 24;
                position = 3;
                return;
            }
            if (dataPointId == 503 || dataPointId == 643 || dataPointId == 433)
            {
                day = 24;
                position = 4;
                return;
            }
            if (dataPointId == 504 || dataPointId == 644 || dataPointId == 434)
            {
                day = 24;
                position = 5;
                return;
            }
            // 505, 645 and 435 close day 24.
            if (dataPointId == 505 || dataPointId == 645 || dataPointId == 435)
            {
                day = 24;
                position = 6;
                return;
            }
            #endregion

            #region e
            // Day 25 ids: 510–515, 650–655 and 440–445.
            if (dataPointId == 510 || dataPointId == 650 || dataPointId == 440)
            {
                day = 25;
                position = 1;
                return;
            }
            if (dataPointId == 511 || dataPointId == 651 || dataPointId == 441)
            {
                day = 25;
                position = 2;
                return;
            }
            if (dataPointId == 512 || dataPointId == 652 || dataPointId == 442)
            {
                day = 25;
                position = 3;
                return;
            }
            if (dataPointId == 513 || dataPointId == 653 || dataPointId == 443)
            {
                day = 25;
                position = 4;
                return;
            }
            if (dataPointId == 514 || dataPointId == 654 || dataPointId == 444)
            {
                day = 25;
                position = 5;
                return;
            }
            // 515, 655 and 445 close day 25.
            if (dataPointId == 515 || dataPointId == 655 || dataPointId == 445)
            {
                day = 25;
                position = 6;
                return;
            }
            #endregion

            #region f
            // Day 26 ids: 520–525, 660–665 and 450–455.
            if (dataPointId == 520 || dataPointId == 660 || dataPointId == 450)
            {
                day = 26;
                position = 1;
                return;
            }
            if (dataPointId == 521 || dataPointId == 661 || dataPointId == 451)
            {
                day = 26;
                position = 2;
                return;
            }
            if (dataPointId == 522 || dataPointId == 662 || dataPointId == 452)
            {
                day = 26;
                position = 3;
                return;
            }
            if (dataPointId == 523 || dataPointId == 663 || dataPointId == 453)
            {
                day = 26;
                position = 4;
                return;
            }
            if (dataPointId == 524 || dataPointId == 664 || dataPointId == 454)
            {
                day = 26;
                position = 5;
                return;
            }
            // 525, 665 and 455 close day 26.
            if (dataPointId == 525 || dataPointId == 665 || dataPointId == 455)
            {
                day = 26;
                position = 6;
                return;
            }
            #endregion

            #region g
            // Day 27 ids: 530–535, 670–675 and 460–465.
            if (dataPointId == 530 || dataPointId == 670 || dataPointId == 460)
            {
                day = 27;
                position = 1;
                return;
            }
            if (dataPointId == 531 || dataPointId == 671 || dataPointId == 461)
            {
                day = 27;
                position = 2;
                return;
            }
            if (dataPointId == 532 || dataPointId == 672 || dataPointId == 462)
            {
                day = 27;
                position = 3;
                return;
            }
            if (dataPointId == 533 || dataPointId == 673 || dataPointId == 463)
            {
                day = 27;
                position = 4;
                return;
            }
            if (dataPointId == 534 || dataPointId == 674 || dataPointId == 464)
            {
                day = 27;
                position = 5;
                return;
            }
            // The last match: 535, 675 or 465 give day 27, position 6.
            if (dataPointId == 535 || dataPointId == 675 || dataPointId == 465)
            {
                day = 27;
                position = 6;
                return;
            }
            #endregion

            // Any id outside the 126 values above (7 days × 6 positions × 3 zones) leaves both
            // outputs at 0, so every path assigns both out parameters.
            day = 0;
            position = 0;
        }
    }
}

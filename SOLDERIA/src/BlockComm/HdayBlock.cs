using SOLDERIA.Communication;
using SOLDERIA.DevCommands;
using SOLDERIA.Enums;
using SOLDERIA.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SOLDERIA.Data;

namespace SOLDERIA.BlockComm
{
    /// <summary>
    /// Блок святкових днів
    /// </summary>
    public class HdayBlock : Block, IDisposable
    {
        /// <summary>
        /// Список отриманих записів програми святкових днів
        /// </summary>
        // Replies are added on the receive thread while the block reads the list, so every use locks it.
        List<DateResponseModel> responses = new List<DateResponseModel>();
        /// <summary>
        /// Команда вичитування згенерованої програми святкових днів
        /// </summary>
        HolidayProgramElementGetter ElementGetter = new HolidayProgramElementGetter(ApplicationManager.Instance.Device);
        /// <summary>
        /// Команда встановлення елемента згенерованої програми святкових днів
        /// </summary>
        HTimeSetter HolidayElementSetter = new HTimeSetter(ApplicationManager.Instance.Device);
        /// <summary>
        /// Інтервал очікування
        /// </summary>
        private int interval;
        /// <summary>
        /// Конструктор блоку
        /// </summary>
        public HdayBlock()
        {
            // A modem link gets a longer wait per request, 2000 instead of 300, passed to every
            // getter and setter call in this block.
            if (ApplicationManager.Instance.IsModemConnected)
            {
                interval = 2000;
            }
            else
            {
                interval = 300;
            }
        }
        /// <summary>
        /// Обробник події завершення команди
        /// </summary>
        private void Device_PrepairedDataEvent(CommandTypeEnum cType, int dataPointId, object data, bool isDisplayed = true, int applicationId = 0, bool isACKorNACK = false)
        {
            // Replies to both writes and reads go into the same list, so a write confirmation can
            // satisfy a later search just as a read would.
            if (cType == CommandTypeEnum.SET_HDAY || cType == CommandTypeEnum.GET_HDAY)
            {
                //SET_HDAY отримали у відповідь на встановлення, GET_HDAY отримали у відповідь на читання
                DateResponseModel drm = new DateResponseModel();
                // The zone is carried in applicationId; every lookup in this class matches on it
                // together with RecordID.
                drm.applicationId = applicationId;
                drm.data = data;
                List<int> values = data as List<int>;
                if (values == null)
                    return;
                drm.RecordID = values[0];
                // A year byte of 255 marks an empty start or resume date; otherwise the year is an
                // offset from 2000, e.g. 24 gives 2024.
                if (values[1] == 255)
                    drm.startDate = null;
                else
                    drm.startDate = new DateTime(2000 + values[1], values[2], values[3]);
                if (values[4] == 255)
                    drm.resumeDate = null;
                else
                    drm.resumeDate = new DateTime(2000 + values[4], values[5], values[6]);
                //Заносимо всі відповіді у список
                lock (responses) responses.Add(drm);
            }
        }
        
        
        #region Methods
        /// <summary>
        /// Метод очищення зони згенерованої програми з пам'яті контролера
        /// </summary>
        /// <param name="zone">Зона, яку потрібно почистити</param>
        public void Clear(int zone)
        {
            // Old replies are dropped so that ClearElement judges each record only on replies read
            // after this point.
            lock (responses) responses.Clear();
            ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEvent;
            Get(zone);
            // Records 11 to 16 hold the six holiday periods, the same numbers Get reads as 10 + 1
            // .. 10 + 6.
            for (int i = 11; i < 17; i++)
            {
                ClearElement(zone, i);
            }
            
            ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
        }
        /// <summary>
        /// Метод вичитування елемента програми
        /// </summary>
        /// <param name="zone">Зона, з якої потрібно вичитати елемент</param>
        /// <param name="recordID">Порядковий номер</param>
        private void GetElement(int zone, int recordID)
        {
            // Blocks with no retry limit until a reply for this zone and record is in the list; an
            // unanswered record keeps the caller waiting.
            DateResponseModel response = null;
            while (response == null)
            {
                lock (responses) response = responses.Find(x => x.applicationId == zone && x.RecordID == recordID);
                if (response == null)
                {
                    //Вичитуємо елемент програми
                    ElementGetter.Run(recordID, zone, interval);
                    // On a modem link a short pause is added between repeated requests.
                    if (ApplicationManager.Instance.IsModemConnected)
                    {
                        Task.Delay(100).Wait();
                    }
                }
            }
        }
        /// <summary>
        /// Repeats read and clear until the record reads back with neither date set; each reply is
        /// consumed so the next check uses a fresh one.
        /// </summary>
        private void ClearElement(int zone, int recordID)
        {
            do
            {
                DateResponseModel response;
                lock (responses) response = responses.Find(x => x.applicationId == zone && x.RecordID == recordID);
                if (response == null)
                {
                    //Вичитуємо елемент програми
                    ElementGetter.Run(recordID, zone, interval);
                }
                else
                {
                    // The reply is removed before testing so that after a clear the loop waits for
                    // a new read-back instead of reusing it.
                    lock (responses) responses.Remove(response);
                    if (!response.startDate.HasValue && !response.resumeDate.HasValue)
                        break;
                    // After this clear the next pass finds no reply and requests the record again.
                    HolidayElementSetter.Clear(interval, recordID, zone);
                }
                if (ApplicationManager.Instance.IsModemConnected)
                {
                    Task.Delay(100).Wait();
                }
            } while (true);
        }

        /// <summary>
        /// Метод вичитування зони згенерованої програми з пам'яті контролера
        /// </summary>
        /// <param name="zone">Зона, яку потрібно вичитати</param>
        public async Task GetAsync(int zone)
        {
            Get(zone);
        }
        /// <summary>
        /// Метод вичитування зони згенерованої програми з пам'яті контролера
        /// </summary>
        /// <param name="zone">Зона, яку потрібно вичитати</param>
        public void Get(int zone)
        { 
            // Get attaches and detaches the handler itself, so callers that already attached it
            // lose it once Get returns.
            ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEvent;

            int generateDay = 10;
            // Not calling SendNext(false) before the first request changes what
            // CommunicationManager sends next.
            CommunicationManager.SendNext(false);
            for (int i = 1; i < 7; i++)
            {
                GetElement(zone, generateDay + i);
            }

            ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
        }
        /// <summary>
        /// Метод копіювання програми з одної зони у іншу
        /// </summary>
        /// <param name="sourceZone">Вихідна зона</param>
        /// <param name="destZone">Зона-призначення</param>
        public void Copy(int sourceZone, int destZone)
        {
            // Both zones are read first, so each record can be compared before anything is
            // written.
            ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEvent;

            lock (responses) responses.Clear();
            Get(sourceZone);
            // The handler was detached by Get(sourceZone) and is attached again by Get(destZone).
            Get(destZone);
            int generateDay = 10;
            for (int i = 1; i <= 6; i++)
            {
                SetCopiedElement(sourceZone, destZone, generateDay + i);
            }
            
            ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
        }
        /// <summary>
        /// Метод копіювання елемента згенерованої програми
        /// </summary>
        /// <param name="sourceZone">Вихідна зона</param>
        /// <param name="destZone">Зона-призначення</param>
        /// <param name="recordID">Порядковий номер</param>
        private void SetCopiedElement(int sourceZone, int destZone, int recordID)
        {
            // Ends only when the destination record's dates equal the source's; each write is
            // checked by reading the destination again.
            while (true)
            {
                DateResponseModel srcRecord, destRecord;
                lock (responses)
                {
                    srcRecord = responses.Find(x => x.applicationId == sourceZone && x.RecordID == recordID);
                    destRecord = responses.Find(x => x.applicationId == destZone && x.RecordID == recordID);
                }
                if (srcRecord == null)
                {
                    GetElement(sourceZone, recordID);
                }
                else if (destRecord == null)
                {
                    GetElement(destZone, recordID);
                }
                else
                {
                    // Nullable DateTime equality treats two empty dates as equal, so an empty
                    // source record matches an empty destination.
                    if (srcRecord.startDate == destRecord.startDate && srcRecord.resumeDate == destRecord.resumeDate)
                        break;
                    lock (responses) responses.Remove(destRecord);
                    List<int> values = srcRecord.data as List<int>;
                    // The write needs the raw start and resume bytes at indexes 1..6, so a short
                    // source reply is read again.
                    if (values.Count < 7)
                    {
                        GetElement(sourceZone, recordID);
                        continue;
                    }
                    // The raw bytes are copied as they stand, so the 255 empty markers pass to the
                    // destination unchanged.
                    HolidayElementSetter.RunAsCopy(interval, recordID, values[1], values[2], values[3], values[4], values[5], values[6], destZone); 
                }
            }
        }
        /// <summary>
        /// Метод запису одного елемента програми у контролер
        /// </summary>
        /// <param name="src">Семантична частина запису</param>
        public void SetElement(DateResponseModel src)
        {
            // The handler is attached only where replies are awaited, so no return below leaves
            // it attached.
            lock (responses) responses.Clear();

            if (src == null)
                return;
            // A period without both dates is written as an empty record rather than stored with
            // one side missing.
            if (src.startDate == null || src.resumeDate == null)
            {
                ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEvent;
                ClearElement(src.applicationId, src.RecordID);
                ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
                return;
            }
            // A resume date earlier than the start date is ignored without a write, compared by
            // year, then month, then day.
            if (src.startDate.Value.Year > src.resumeDate.Value.Year)
                return;
            if (src.startDate.Value.Year == src.resumeDate.Value.Year)
            {
                if (src.startDate.Value.Month > src.resumeDate.Value.Month)
                    return;
                if (src.startDate.Value.Month == src.resumeDate.Value.Month)
                {
                    if (src.startDate.Value.Day > src.resumeDate.Value.Day)
                        return;
                }
            }

            ApplicationManager.Instance.Device.PrepairedDataEvent += Device_PrepairedDataEvent;
            DateResponseModel current = null;

            while (current == null)
            {
                //Перевіряємо наявність у списку отриманих відповідей
                lock (responses) current = responses.Find(x => x.applicationId == src.applicationId && x.RecordID == src.RecordID);
                // GetElement runs even after a reply is found, so one extra read is always
                // requested per pass.
                GetElement(src.applicationId, src.RecordID);
            }

            //Перевіряємо, чи записався елемент у пам'ять
            while (src.startDate != current.startDate || src.resumeDate != current.resumeDate)
            {
                //Видаляємо з колекції поточну відповідь
                lock (responses) responses.RemoveAll(x => x == current);
                // Clearing current makes the inner loop below wait for a reply that arrives after
                // this write.
                current = null;
                //Встановлюємо елемент згенерованої програми
                HolidayElementSetter.Run(interval, src.RecordID, src.startDate.Value.Year, src.startDate.Value.Month, src.startDate.Value.Day, src.resumeDate.Value.Year, src.resumeDate.Value.Month, src.resumeDate.Value.Day, src.applicationId);
                while (current == null)
                {
                    //Перевіряємо наявність у списку отриманих відповідей
                    lock (responses) current = responses.Find(x => x.applicationId == src.applicationId && x.RecordID == src.RecordID);
                    GetElement(src.applicationId, src.RecordID);
                }
            }

            ApplicationManager.Instance.Device.PrepairedDataEvent -= Device_PrepairedDataEvent;
        }
        #endregion

        #region IDisposable Support
        /// <summary>
        /// Dispose only sets this flag; the event handler and commands are left untouched.
        /// </summary>
        private bool disposedValue = false; // Для определения избыточных вызовов

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}

/*
 * Drives a Chrome browser through a list of steps read from a schedule workbook, once for each row
 * of a source workbook the user picks, and writes a result column out to a new workbook. The
 * constructor loads schedule.xlsx from the executable's folder into scheduleList. Open File fills
 * targetBookList and its row count. Process replays the schedule for each source row, and a
 * "Latest Collection" table step writes into the second cell of the current row. Save copies the
 * first two columns into a new sheet and records the path that Go To File opens. One Excel
 * instance is shared by all of these, and Open File must run before Process or Save, because both
 * read targetBookList and uboundTarget.
 */
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Support.UI;
using SeleniumExtras.WaitHelpers;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace TestSelenium
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// A single Excel process is created with the window and used for the schedule, source and
        /// output workbooks. It is quit only in buttonCloseApp_Click.
        /// </summary>
        Excel.Application excel = new Excel.Application();
        Excel.Workbook wb, configBook;
        Excel.Worksheet worksheet, configSheet;
        ChromeDriver chromeDriver;
        /// <summary>
        /// Holds the source rows as strings. Column 0 is the value typed by "Policy" paste steps,
        /// and column 1 receives the date found by the table step.
        /// </summary>
        List<String[]> targetBookList = new List<String[]>();
        /// <summary>
        /// Holds the schedule rows. Column 0 is the action, 1 is a URL or XPath, 2 is an index into
        /// the XPath matches, 3 is text to type, and 5 is a mode such as "First Step", "Policy" or
        /// "Latest Collection".
        /// </summary>
        List<String[]> scheduleList = new List<String[]>();
        /// <summary>
        /// Element [0,0] holds each sheet's row count, and the loops in Process and Save are
        /// bounded by it rather than by the list lengths.
        /// </summary>
        int[,] uboundTarget = new int[1, 2], uboundSchedule = new int[1, 2];
        /// <summary>
        /// The culture is captured before the constructor switches to en-US, so the close button
        /// can restore it.
        /// </summary>
        CultureInfo oldCI = Thread.CurrentThread.CurrentCulture;
        /// <summary>
        /// Stays empty until a save dialog is confirmed.
        /// </summary>
        String resultLocation = "";
        Boolean firstStep = true;
        public MainWindow()
        {
            InitializeComponent();

            #region Workbook Schedule
            String assemblyPath = Assembly.GetEntryAssembly().Location, workbookPath;
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(assemblyPath);
            workbookPath = fileInfo.Directory.FullName;
            // This culture stays in effect for the whole session until buttonCloseApp_Click puts
            // oldCI back.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            configBook = excel.Workbooks.Open(workbookPath + "\\" + "schedule.xlsx");
            configSheet = (Excel.Worksheet)configBook.Worksheets[1];  
            // The last used cell gives the extent of the used area, so a last cell at F12 yields
            // rw 12 and cl 6.
            Excel.Range rng = configSheet.Cells.SpecialCells(Excel.XlCellType.xlCellTypeLastCell, Type.Missing);
            int rw = rng.Row, cl = rng.Column;


            // Excel cells are 1-based, so array slot [i][j] reads cell (i+1, j+1). Empty cells
            // become "" so that the string switches in Process never see null.
            for (int i = 0; i < rw; i++)
            {
                // The six slots match schedule columns 0 to 5, which Process reads.
                String[] tempStringArray = new String[6];
                for (int j = 0; j < cl; j++)
                {
                    if (configSheet.Range[configSheet.Cells[i + 1, j + 1], configSheet.Cells[i + 1, j + 1]].Value != null)
                    {
                        tempStringArray[j] = configSheet.Range[configSheet.Cells[i + 1, j + 1], configSheet.Cells[i + 1, j + 1]].Value.ToString();
                    }
                    else
                    {
                        tempStringArray[j] = "";
                    }

                }
                scheduleList.Add(tempStringArray);
            }
            uboundSchedule[0, 0] = rw;
            uboundSchedule[0, 1] = cl;
            #endregion Workbook Schedule
        }

        private void buttonOpenFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.Filter = "Excel Files| *.xls; *.xlsx; *.xlsm";
                if (openFileDialog.ShowDialog() == true)
                {
                    // The workbook opens in the shared Excel instance and is closed once its cells
                    // have been copied, so later steps work only from targetBookList.
                    wb = excel.Workbooks.Open(openFileDialog.FileName);
                    worksheet = (Excel.Worksheet)wb.Worksheets[1];
                    Excel.Range rng = worksheet.Cells.SpecialCells(Excel.XlCellType.xlCellTypeLastCell, Type.Missing);
                    int rw = rng.Row, cl = rng.Column;
                    // Clearing the list first means a second Open File replaces the earlier rows
                    // instead of appending to them.
                    targetBookList.Clear();
                    for (int i = 0; i < rw; i++)
                    {
                        // The two slots hold the key value and the result that Process fills and
                        // Save writes.
                        String[] tempStringArray = new String[2];
                        for (int j = 0; j < cl; j++)
                        {
                            tempStringArray[j] = Convert.ToString(worksheet.Range[worksheet.Cells[i + 1, j + 1], worksheet.Cells[i + 1, j + 1]].Value);
                        }
                        targetBookList.Add(tempStringArray);
                    }
                    uboundTarget[0, 0] = rw;
                    uboundTarget[0, 1] = cl + 3;
                    fileLocation.Text = openFileDialog.FileName;
                    wb.Close();
                }
            }
            catch (Exception error)
            {
                // Any failure in the dialog, open or read is shown in the path box instead of
                // being raised.
                fileLocation.Text = error.Message;
            }
        }

        private void buttonCloseApp_Click(object sender, RoutedEventArgs e)
        {
            // Closes the schedule workbook without saving, quits Excel, restores the thread
            // culture and then closes the window.
            configBook.Close(false);
            excel.Application.Quit();
            excel.Quit();
            Thread.CurrentThread.CurrentCulture = oldCI;
            Close();
        }

        private void buttonGoToFile_Click(object sender, RoutedEventArgs e)
        {
            if (resultLocation == "") { /*Nothing saved yet*/ return; }
            // Explorer opens the folder of the last saved result, and the path is quoted so that
            // spaces survive.
            string path = System.IO.Path.GetDirectoryName(resultLocation);
            System.Diagnostics.Process.Start("explorer.exe", "\"" + path + "\"");
        }

        private void buttonProcess_Click(object sender, RoutedEventArgs e)
        {
            // Each run creates a new browser, and the finally block quits it whether the run
            // completes or throws.
            chromeDriver = new ChromeDriver();
            try
            {
                // Any page load longer than 20 seconds throws, which ends the whole run through
                // the catch.
                chromeDriver.Manage().Timeouts().PageLoad = TimeSpan.FromSeconds(20);
                By by = By.XPath("//meta[@charset='UTF-8']");
                ReadOnlyCollection<IWebElement> elements = chromeDriver.FindElements(by);
                // Every source row from the second one on replays the full schedule. The schedule
                // loop also starts at 1, which skips the schedule's first row.
                for (int i = 1/*Ignore First Row Of Source Spreadsheet*/; i < uboundTarget[0, 0]; i++)
                {
                    for (int j = 1; j < uboundSchedule[0, 0]; j++)
                    {
                        // Action names not listed here fall through to default and are skipped.
                        switch (scheduleList[j][0])
                        {
                            case "Navigate":
                                switch (scheduleList[j][5])
                                {
                                    // A "First Step" row runs only while i is 1, so its step
                                    // happens once per run and is skipped for every later source
                                    // row.
                                    case "First Step":
                                        if (i == 1) { /*Do only once*/ chromeDriver.Url = scheduleList[j][1]; chromeDriver.Navigate(); ReadyBrowser(); }
                                        break;
                                    default:
                                        chromeDriver.Url = scheduleList[j][1]; chromeDriver.Navigate(); ReadyBrowser();
                                        break;
                                }

                                break;
                            case "Paste":
                                by = By.XPath(scheduleList[j][1]);
                                // The element used is the one at the column-2 index among all
                                // matches. An index past the end throws and stops the run.
                                elements = chromeDriver.FindElements(by);
                                switch (scheduleList[j][5])
                                {
                                    // "Policy" types the current source row's key, so each row
                                    // sends its own value. The other modes type the fixed text
                                    // from schedule column 3.
                                    case "Policy":
                                        elements[int.Parse(scheduleList[j][2])].SendKeys(targetBookList[i][0]); ReadyBrowser();
                                        break;
                                    case "First Step":
                                        if (i == 1) { /*Do only once*/ elements[int.Parse(scheduleList[j][2])].SendKeys(scheduleList[j][3]); ReadyBrowser(); }
                                        break;
                                    default:
                                        elements[int.Parse(scheduleList[j][2])].SendKeys(scheduleList[j][3]); ReadyBrowser();
                                        break;
                                }
                                break;
                            case "Click":
                                by = By.XPath(scheduleList[j][1]);
                                elements = chromeDriver.FindElements(by);
                                switch (scheduleList[j][5])
                                {
                                    case "First Step":
                                        if (i == 1) { /*Do only once*/ elements[int.Parse(scheduleList[j][2])].Click(); ReadyBrowser(); }
                                        break;
                                    default:
                                        elements[int.Parse(scheduleList[j][2])].Click(); ReadyBrowser();
                                        break;
                                }

                                break;
                            case "Clear":
                                by = By.XPath(scheduleList[j][1]);
                                elements = chromeDriver.FindElements(by);
                                switch (scheduleList[j][5])
                                {
                                    case "First Step":
                                        if (i == 1) { /*Do only once*/ elements[int.Parse(scheduleList[j][2])].Clear(); ReadyBrowser(); }
                                        break;
                                    default:
                                        elements[int.Parse(scheduleList[j][2])].Clear(); ReadyBrowser();
                                        break;
                                }
                                break;
                            case "Wait":
                                // The step continues once at least one element matches the XPath.
                                WaitElementsLoaded(scheduleList[j][1]);
                                break;
                            case "Table":
                                by = By.XPath(scheduleList[j][1]);
                                // The table is chosen by index among the XPath matches, and its
                                // rows are scanned in document order.
                                IWebElement table = chromeDriver.FindElements(by)[int.Parse(scheduleList[j][2])];
                                IList<IWebElement> rows = table.FindElements(By.TagName("tr"));

                                switch (scheduleList[j][5])
                                {
                                    case "Latest Collection":
                                        // Column 16 holds the status, 12 the payment method and 9
                                        // the date. A row with another status, or a cash row,
                                        // resets the result to "". The first row that has the
                                        // collected status, is not cash and has a date sets the
                                        // result and stops the scan.
                                        foreach (IWebElement row in rows)
                                        {
                                            IList<IWebElement> columns = row.FindElements(By.TagName("td"));
                                            if (columns.Count < 17) { /*Header row or short row*/ continue; }
                                            bool isCollected = columns[16].Text.Contains("Đã thu");
                                            bool isCashMethod = columns[12].Text.Contains("Cash");
                                            if (isCollected)
                                            {
                                                if (!isCashMethod)
                                                {
                                                    if (columns[9].Text != "")
                                                    {
                                                        // The first ten characters are parsed as dd/MM/yyyy
                                                        // and one day is added. The result is written as
                                                        // d/MM/yyyy with a leading space, so the day loses
                                                        // its leading zero while the month keeps it.
                                                        targetBookList[i][1] = (" " + DateTime.ParseExact(columns[9].Text.Substring(0, 10), "dd/MM/yyyy", CultureInfo.InvariantCulture).AddDays(1).ToString("d/MM/yyyy", CultureInfo.InvariantCulture));
                                                        break;
                                                    }

                                                }
                                                else
                                                {
                                                    targetBookList[i][1] = "";
                                                }
                                            }
                                            else
                                            {
                                                targetBookList[i][1] = "";
                                            }
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                // An error skips every remaining row and step, but values already written into
                // targetBookList are kept for Save.
                fileLocation.Text = error.Message;
            }
            finally
            {
                chromeDriver.Quit();
            }
        }

        private void buttonSaveFile_Click(object sender, RoutedEventArgs e)
        {
            // The new workbook is created in the shared Excel instance and is not closed here.
            Excel.Workbook wb = excel.Workbooks.Add();
            Excel.Worksheet ws = (Excel.Worksheet)wb.Worksheets[1];
            // Sheet row i takes targetBookList[i-1], including the first row, and only columns 1
            // and 2 are written.
            for (int i = 1; i < uboundTarget[0, 0] + 1; i++)
            {
                for (int j = 1; j < 3; j++)
                {
                    ws.Range[ws.Cells[i, j], ws.Cells[i, j]].Value = Convert.ToString(targetBookList[i - 1][j - 1]);
                }
            }
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Excel files (*.xlsx)|*.xlsx";
            if (saveFileDialog.ShowDialog() == true)
            {
                ws.SaveAs(saveFileDialog.FileName);
                // Recorded only after a confirmed dialog, so Go To File does nothing until a save
                // has happened.
                resultLocation = saveFileDialog.FileName;
            }
        }

        /// <summary>
        /// Polls document.readyState until it is "complete", waiting up to 30 seconds. Process
        /// calls it after every navigate, type, click and clear.
        /// </summary>
        private void ReadyBrowser()
        {
            Boolean jsReady;
            jsReady = (new WebDriverWait(chromeDriver, TimeSpan.FromSeconds(30.00))).Until<Boolean>(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete"));
            while (jsReady == false)
            {
                jsReady = (new WebDriverWait(chromeDriver, TimeSpan.FromSeconds(30.00))).Until<Boolean>(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete"));
            }
        }
        /// <summary>
        /// Waits up to 20 seconds for elements matching the XPath and throws on timeout, which ends
        /// the run through the catch in buttonProcess_Click.
        /// </summary>
        private void WaitElementsLoaded(string target_xpath)
        {
            WebDriverWait wait = new WebDriverWait(chromeDriver, TimeSpan.FromSeconds(20.00));
            wait.Until(ExpectedConditions.PresenceOfAllElementsLocatedBy(By.XPath(target_xpath)));
        }
    }
}

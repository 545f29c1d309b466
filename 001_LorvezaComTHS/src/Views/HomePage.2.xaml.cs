using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Settings;
using Lorveza.Com.THS.Strings;
using Lorveza.Com.THS.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Lorveza.Com.THS.Data;

namespace Lorveza.Com.THS.Views
{
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Runs once a second. Each countdown counts down one per tick, a value of -1 means it is
        /// switched off, and the work runs on the tick the value first drops below zero.
        /// </summary>
        async void OnAppTimerSecondTick(object sender, EventArgs e)
        {
            if (AppSettings.HostMemberId > 0 && !App.IsGlobalTimerStarted)
            {
                UpdateTimeValues(App.ActiveProfile.LastSymptomReportAt.Value.Ticks, App.ActiveProfile.LastSymptomReportCode);
            }
            if (App.CountDownForDemo > -1)
            {
                DemoCountDownLabel.Text = App.CountDownForDemo.ToString();
            }
            if (App.CountDownToMessageCheck > -1)
            {
                App.CountDownToMessageCheck--;
                if (App.CountDownToMessageCheck < 0)
                {
                    // Reset before the awaits below. The handler is async void, so later ticks can
                    // start while this one is still waiting, and they must already see a running
                    // countdown. This gives about 900 ticks (15 minutes) between checks.
                    App.CountDownToMessageCheck = 900;
                    List<Message> lstMessages = await DbMessages.Instance.GetBroadUniCastMessagesAsync(AppSettings.HostMemberId);
                    int broadCastIndex = -1;
                    if (lstMessages != null && lstMessages.Count > 0)
                    {
                        for (int i = 0; i < lstMessages.Count; i++)
                        {
                            // Every fetched message is stored locally, whatever its type.
                            await DbLocalMessages.Instance.SaveByGuidAsync(lstMessages[i]);
                            // Only the first broadcast in the list is shown and logged. Later
                            // broadcasts in the same batch are stored but not shown.
                            if (broadCastIndex == -1 && lstMessages[i].MessageType == EventType.BroadCastMessage)
                            {
                                broadCastIndex = i;
                            }
                        }
                        if (broadCastIndex > -1)
                        {
                            // Awaited, so the event is logged only after the message has been
                            // shown.
                            await PleaseWait.Start(lstMessages[broadCastIndex].MessageSubject, lstMessages[broadCastIndex].MessageBody, true);
                            // EventId pairs the message guid with the member id, so the same
                            // broadcast gives a separate entry per member.
                            EventLog log = new EventLog()
                            {
                                EventId = $"{lstMessages[broadCastIndex].MessageGuid}:{AppSettings.HostMemberId}",
                                EventType = lstMessages[broadCastIndex].MessageType,
                                CreatedAt = DateTime.Now,
                                SortingDateTime = DateTime.Now.ToString("yy-MM-dd HH:mm:ss.fff")
                            };
                            await DbEventLogs.Instance.SaveEventLogAsync(log);
                        }
                    }
                }
            }
            if (App.CountDownToVersionCheck > -1)
            {
                App.CountDownToVersionCheck--;
                // This counter is not reset here. If an install is in progress on the tick it
                // reaches -1, the version check is skipped, and the counter then stays switched
                // off.
                if (App.CountDownToVersionCheck < 0 && App.IsInstallingApp == false)
                {
                    ApiCommand apiCommand = await CustomCommands.Instance.CheckForNewAppVersion(true);
                    if (apiCommand != null && apiCommand.IsSuccess)
                    {
                        await PleaseWait.Start(apiCommand.StringValue, apiCommand.ReturnString, true);
                        EventLog log = new EventLog()
                        {
                            EventId = $"{apiCommand.CommandParam}:{AppSettings.HostMemberId}",
                            EventType = apiCommand.CommandId,
                            CreatedAt = DateTime.Now,
                            SortingDateTime = DateTime.Now.ToString("yy-MM-dd HH:mm:ss.fff")
                        };
                        await DbEventLogs.Instance.SaveEventLogAsync(log);
                    }
                }
            }
            if (App.CountDownToSystemCheck > -1)
            {
                App.CountDownToSystemCheck--;
            }
            if (App.CountDownToUpdateCheck > -1)
            {
                App.CountDownToUpdateCheck--;
                if (App.CountDownToUpdateCheck < 0)
                {
                    // The server is consulted only while an email or password change is still
                    // pending for the active profile.
                    if ((App.ActiveProfile.PendingUpdateFlags & PendingUpdate.Email) > 0 || (App.ActiveProfile.PendingUpdateFlags & PendingUpdate.Password) > 0)
                    {
                        Member member = await DbMembers.Instance.GetMemberByIdAsync(App.ActiveProfile.MemberId);
                        if (member != null)
                        {
                            bool toDoUpdate = false;
                            AddedMember local = await DbLocalAddedMembers.Instance.GetItemByIdAsync(App.ActiveProfile.MemberId);
                            Utils.PublicInstancePropertiesEqual(local, App.ActiveProfile);
                            if (member.IsEmailVerified == true)
                            {
                                // Clears only the Email bit and keeps any pending Password bit.
                                member.PendingUpdateFlags = member.PendingUpdateFlags & ~PendingUpdate.Email;
                                App.ActiveProfile.PendingUpdateFlags = member.PendingUpdateFlags;
                                App.ActiveProfile.IsEmailVerified = true;
                                toDoUpdate = true;
                            }
                            // A stored hash that differs from the local copy is taken as a
                            // completed password change. The profile takes the server's hash and
                            // timestamp.
                            if (member.HashedPassword != local.HashedPassword)
                            {
                                member.PendingUpdateFlags = member.PendingUpdateFlags & ~PendingUpdate.Password;
                                App.ActiveProfile.PendingUpdateFlags = member.PendingUpdateFlags;
                                App.ActiveProfile.HashedPassword = member.HashedPassword;
                                App.ActiveProfile.PasswordUpdatedAt = member.PasswordUpdatedAt;
                                toDoUpdate = true;
                            }
                            // Both the server record and the local profile are written only when
                            // one of the flags was cleared, so the two stay in step.
                            if (toDoUpdate)
                            {
                                await DbMembers.Instance.SaveMemberAsync(member);
                                await DbLocalAddedMembers.Instance.SaveItemAsync(App.ActiveProfile);
                            }
                        }
                        else
                        {
                            // The countdown is re-armed (300 ticks) only when the member could not
                            // be read. In every other case the check has run once and the
                            // countdown stays switched off.
                            App.CountDownToUpdateCheck = 300;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Static, so it works through the homePage field. All label and colour changes are posted
        /// to the main thread because the tick can run elsewhere.
        /// </summary>
        static void UpdateTimeValues(long longTicks, string LastSymptomReportCode)
        {
            DateTime lastReportDateTime = new DateTime(longTicks);
            Device.BeginInvokeOnMainThread(() =>
            {
                homePage.LocalDateTime1.Text = Utilities.Calendar.ToJulian(DateTime.Now, "compact", true);
                homePage.LocalDateTime2.Text = App.ActiveProfile.PreferredLanguage == "om" ? DateTime.Now.ToString("dddd MMMM d  yyyy", CultureInfo.CreateSpecificCulture("om-ET")) : DateTime.Now.ToString("ddd d MMM yyyy", CultureInfo.CreateSpecificCulture("en"));
                if (homePage.NextDailyReportLabel.IsVisible)
                {
                    string signal = "";
                    if (LastSymptomReportCode != null)
                    {
                        // The code is expected as three parts separated by '-', and the middle
                        // part is the status. Null or any other shape leaves the panel colour as
                        // it was.
                        var split = LastSymptomReportCode.Split('-');
                        if (split.Length == 3)
                        {
                            signal = split[1];
                        }
                    }
                    if (signal.Length > 0)
                    {
                        switch (signal)
                        {
                            case "0":
                                homePage.SinceLastDailyReportPanel.BackgroundColor = Color.SeaGreen;
                                break;
                            case "1":
                                homePage.SinceLastDailyReportPanel.BackgroundColor = Color.DarkOrange;
                                break;
                            case "2":
                                homePage.SinceLastDailyReportPanel.BackgroundColor = Color.Tomato;
                                break;
                            case "9":
                                homePage.SinceLastDailyReportPanel.BackgroundColor = Color.OrangeRed;
                                break;
                            default:
                                homePage.SinceLastDailyReportPanel.BackgroundColor = Color.DodgerBlue;
                                break;
                        }
                    }

                    TimeSpan difference = DateTime.Now.Subtract(lastReportDateTime);
                    double hs = difference.TotalHours;
                    // 365 * 24 + 6 = 8766 hours, which is 365.25 days.
                    if (hs > (365 * 24 + 6))
                    {
                        homePage.SinceLastDailyReportLabel.Text = AppStrings.DailyReportSinceLastOverAYear;
                    }
                    else if (hs > 100 * 24)
                    {
                        // Months are counted as 30-day blocks. For example, 2500 hours gives 2500
                        // / 720 = 3 months.
                        homePage.SinceLastDailyReportLabel.Text = String.Format(AppStrings.DailyReportSinceLastMonths, (int)(hs / (24 * 30)));
                    }
                    else if (hs > 3 * 24)
                    {
                        // Between 3 and 100 days only whole days are shown. For example, 100 hours
                        // shows 4 days.
                        homePage.SinceLastDailyReportLabel.Text = String.Format(AppStrings.DailyReportSinceLastDays, (int)(hs / 24));
                    }
                    else if (hs > 24)
                    {
                        // For example, 50.5 hours gives d = 2 and h = 2, and exactly 48 hours
                        // gives "2 days".
                        int d = (int)hs / 24;
                        int h = (int)(hs - d * 24);
                        if (h == 0)
                        {
                            homePage.SinceLastDailyReportLabel.Text = String.Format(AppStrings.DailyReportSinceLastDays, d);
                        }
                        else
                        {
                            homePage.SinceLastDailyReportLabel.Text = String.Format(AppStrings.DailyReportSinceLastDaysHours, d, h);
                        }
                    }
                    else
                    {
                        int h = (int)hs;
                        // For example, 1.75 hours gives h = 1 and m = 45.
                        int m = (int)((hs - h) * 60);
                        // The seconds part of the elapsed time. For example, 0.0125 hours is 45
                        // seconds. It is shown only during the first minute.
                        int s = (int)(hs * 3600 % 60);
                        if (h == 0 && m == 0)
                        {
                            homePage.SinceLastDailyReportLabel.Text = String.Format(AppStrings.DailyReportSinceLastSeconds, s);
                        }
                        else if (h == 0)
                        {
                            homePage.SinceLastDailyReportLabel.Text = String.Format(AppStrings.DailyReportSinceLastMinutes, m);
                        }
                        else if (m == 0)
                        {
                            homePage.SinceLastDailyReportLabel.Text = String.Format(AppStrings.DailyReportSinceLastHours, h);
                        }
                        else
                        {
                            homePage.SinceLastDailyReportLabel.Text = String.Format(AppStrings.DailyReportSinceLastHoursMinutes, h, m);
                        }
                    }
                }
            });
        }
    }
}

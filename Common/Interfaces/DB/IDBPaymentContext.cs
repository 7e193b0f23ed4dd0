/*
 * The kiosk database as the payments module sees it: cassettes with their bills, payments and the
 * event log. A cassette or payment id of 0 means none. The open cassette is the one inserted last,
 * until another is inserted: a collection closes it, and it stays the open cassette, closed.
 */
using System;
using System.Collections.Generic;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Payments;
using Interfaces.Event;

namespace Interfaces.DB
{
    public interface IDBPaymentContext
    {
        long LastOpenCassetteId { get; }
        /// <summary>The cassette closed last.</summary>
        long LastCassetteId { get; }
        Cassette LastOpenCassette { get; }
        List<CassetteBillInfo> GetCassetteBillsInfo(long cassetteId);
        DateTime? GetCassetteRemovedTime(long cassetteId);
        /// <summary>Closes every open payment and returns how many were closed.</summary>
        int CloseAllPayments();
        /// <summary>The oldest closed, unsent payment whose id is not in exceptPayIds, or null.</summary>
        Payment CashPaymentToSend(string[] exceptPayIds);
        void MarkPaymentAsSent(long payId);
        /// <summary>Adds an open payment and returns its id.</summary>
        long AddPayment(long serviceId, decimal amount, decimal commission);
        void SetPaymentState(long payId, bool paid, bool closed);
        void InsertPaymentParam(long payId, string name, string value);
        /// <summary>Closes the open cassette and returns its id.</summary>
        long CloseCassette(int userId, DateTime timeRemoved);
    }

    public interface IDBEventManager
    {
        void AddToEventLog(EventSource source, EventCode code, string data = null);
    }
}

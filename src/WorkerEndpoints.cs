/*
 * Records for the worker's JSON replies to wallet creation and receive-address creation; a missing
 * ExpiresAt reads as null.
 */
using System.Net.Http.Json;
using BitcashService.Data.Entities;
using BitcashService.Services;
using Microsoft.EntityFrameworkCore;

record WorkerCreateResponse(
    bool Success,
    string WalletRef,
    decimal Amount,
    long? ExpiresAt
);

record WorkerAddressCreateResponse(
    bool Success,
    string ReceiveAddr,
    bool WasFirst,
    decimal Fee,
    decimal Balance,
    int Count
);

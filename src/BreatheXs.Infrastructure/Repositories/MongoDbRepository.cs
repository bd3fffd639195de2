using System.Linq.Expressions;
using BreatheXs.Core.Interfaces;
using BreatheXs.Core.Models;
using BreatheXs.Core.Repositories;
using BreatheXs.Core.Services;
using Microsoft.Extensions.Logging;
using MongoDB.Bson;
using MongoDB.Driver;
using Jalmebex.Particulates.Models;

namespace BreatheXs.Infrastructure.Repositories;

/// <summary>
/// Provides methods to interact with a MongoDB database.
/// </summary>
/// <remarks>This repository offers a range of CRUD (Create, Read, Update, Delete) operations for MongoDB
/// collections, supporting asynchronous and synchronous access. Collections are named after the stored type, and
/// telemetry readings are kept in one collection per device. All methods use the database connection configured in
/// the repository instance. Exceptions may be thrown for invalid queries, connection issues, or if required
/// parameters are missing.</remarks>
public class MongoDbRepository : IGenericRepository, ITelemetryRepository
{
    #region Private Members

        private const string WindowsInstallLocation = "C:\\Program Files\\MongoDB\\";
        private IMongoClient? client;
        private IMongoDatabase? database;
        private readonly ILogger<MongoDbRepository> _logger;
        private readonly IAppSettingsService _appSettingsService;
    #endregion

    #region Methods

    /// <summary>
    /// Initializes a new instance of the MongoDbRepository class and establishes a connection to the database.
    /// </summary>
    /// <remarks>The constructor attempts to connect to the database using the connection string in the
    /// application settings. If the connection succeeds, required indexes are created; if not, index creation is
    /// skipped. Callers must ensure that application settings are properly configured before using this
    /// repository.</remarks>
    /// <param name="appSettingsService">The application settings service used to retrieve the database connection string. Cannot be null.</param>
    /// <param name="logger">The logger used to record diagnostic and operational information for the repository. Cannot be null.</param>
    public MongoDbRepository(IAppSettingsService appSettingsService, ILogger<MongoDbRepository> logger)
    {
        _appSettingsService = appSettingsService;
        _logger = logger;

        if (ConnectToDatabase())
        {
            CreateIndexes();
        }
    }

    /// <summary>
    /// Connects to the database using the configured connection string and checks that it responds.
    /// </summary>
    /// <returns>true if the database answered a ping within one second; otherwise, false.</returns>
    public bool ConnectToDatabase()
    {
        try
        {
            var connectionString = _appSettingsService.Get().ConnectionString;

            client = new MongoClient(connectionString);
            database = client.GetDatabase("BreatheXs");

            return database.RunCommandAsync((Command<BsonDocument>)"{ping:1}").Wait(1000);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(ConnectToDatabase));
            return false;
        }
    }

    /// <summary>
    /// Determines whether the database software is installed on the current system.
    /// </summary>
    /// <remarks>This method checks for the presence of database installation components specific to the
    /// detected operating system. If called on an unsupported platform, the result may not reflect actual software
    /// installation.</remarks>
    /// <returns>true if the database software installation directory exists on the system; otherwise, false.</returns>
    public bool IsDatabaseInstalled()
    {
        try
        {
            string filePath;
            if (MultiPlatform.OperatingSystem == "Windows")
            {
                filePath = WindowsInstallLocation;
            }
            else
                return false;
            return Directory.Exists(filePath);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(IsDatabaseInstalled));
            return false;
        }
    }

    /// <summary>
    /// Asynchronously counts the number of documents in the database that match the specified predicate.
    /// </summary>
    /// <remarks>The collection name used for counting is derived from the type name of T. Exceptions may be
    /// propagated from the underlying database provider if the count operation fails.</remarks>
    /// <typeparam name="T">The type of document to count.</typeparam>
    /// <param name="predicate">An expression that defines the filter criteria for the documents to count. Only documents that satisfy this
    /// predicate will be included in the result.</param>
    /// <returns>A task that represents the asynchronous count operation. The task result contains the number of documents
    /// that match the specified predicate.</returns>
    public async Task<long> CountAsync<T>(Expression<Func<T, bool>> predicate)
    {
        try
        {
            var collection = database.GetCollection<T>(typeof(T).Name);
            return await collection.CountDocumentsAsync(predicate);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(CountAsync));
            throw;
        }
    }

    /// <summary>
    /// Asynchronously counts the total number of documents in the MongoDB collection associated with the specified
    /// type.
    /// </summary>
    /// <remarks>The collection name used for the count operation is derived from the type name of T.
    /// Exceptions may be thrown if a database error occurs.</remarks>
    /// <typeparam name="T">The type of objects whose corresponding collection will be counted.</typeparam>
    /// <returns>A task that represents the asynchronous operation. The task result contains the total number of documents in
    /// the collection.</returns>
    public async Task<long> CountAllAsync<T>()
    {
        try
        {
            var collection = database.GetCollection<T>(typeof(T).Name);
            var filter = Builders<T>.Filter.Empty;
            return await collection!.CountDocumentsAsync(filter);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(CountAllAsync));
            throw;
        }
    }

    /// <summary>
    /// Asynchronously deletes all documents in the collection that match the specified predicate.
    /// </summary>
    /// <typeparam name="T">The type of objects stored in the collection.</typeparam>
    /// <param name="predicate">An expression that defines the filter criteria for the documents to be deleted. Only documents that satisfy this
    /// predicate will be removed.</param>
    /// <returns>A task that represents the asynchronous delete operation. The result contains the number of documents deleted.</returns>
    public async Task<long> DeleteAsync<T>(Expression<Func<T, bool>> predicate)
    {
        try
        {
            var collection = database.GetCollection<T>(typeof(T).Name);
            var result = await collection.DeleteManyAsync(predicate);

            return result.DeletedCount;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(DeleteAsync));
            throw;
        }
    }

    /// <summary>
    /// Asynchronously retrieves all items of the specified type from the database.
    /// </summary>
    /// <remarks>All results are fetched in a single operation and may be memory-intensive for large
    /// collections.</remarks>
    /// <typeparam name="T">The type of items to retrieve. Determines the name of the MongoDB collection to query.</typeparam>
    /// <returns>A task that represents the asynchronous operation. The task result contains a list of all items of type T
    /// found in the corresponding database collection.</returns>
    public async Task<List<T>> GetAllAsync<T>()
    {
        try
        {
            var collection = database.GetCollection<T>(typeof(T).Name);
            return await collection.Find(Builders<T>.Filter.Empty).ToListAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(GetAllAsync));
            throw;
        }
    }

    /// <summary>
    /// Retrieves all items from the database that match the specified predicate.
    /// </summary>
    /// <remarks>The returned list may be empty if no items match the predicate. Exceptions may be thrown if the
    /// database connection fails or the predicate is invalid.</remarks>
    /// <typeparam name="T">The type of objects to retrieve from the database.</typeparam>
    /// <param name="predicate">An expression that defines the conditions to filter the items. Only items that satisfy this predicate will
    /// be included in the result.</param>
    /// <returns>A list of items of type T that match the specified predicate. If no items match, the list will be empty.</returns>
    public List<T> GetMultipleItems<T>(Expression<Func<T, bool>> predicate)
    {
        try
        {
            return database.GetCollection<T>(typeof(T).Name).Find(predicate).ToList(default);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(GetMultipleItems));
            throw;
        }
    }

    /// <summary>
    /// Asynchronously retrieves all items of type T from the database that match the specified predicate.
    /// </summary>
    /// <remarks>The search is performed against the collection associated with the type T. If the predicate does
    /// not match any items, the method returns an empty list.</remarks>
    /// <typeparam name="T">The type of items to retrieve from the database.</typeparam>
    /// <param name="predicate">An expression that defines the conditions to filter the items to be retrieved.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a list of items that satisfy the
    /// specified predicate.</returns>
    public async Task<List<T>> GetMultipleItemsAsync<T>(Expression<Func<T, bool>> predicate)
    {
        try
        {
            return await database.GetCollection<T>(typeof(T).Name).Find(predicate).ToListAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(GetMultipleItemsAsync));
            throw;
        }
    }

    /// <summary>
    /// Retrieves the single item of type T that matches the specified predicate, or null if no matching item is found.
    /// </summary>
    /// <typeparam name="T">The type of objects to search within the collection.</typeparam>
    /// <param name="predicate">An expression that defines the conditions used to filter the collection. Only items that satisfy this
    /// predicate will be considered.</param>
    /// <returns>The item of type T that matches the predicate, or null if no item satisfies the condition.</returns>
    public async Task<T> GetSingleItemAsync<T>(Expression<Func<T, bool>> predicate)
    {
        try
        {
            return await database.GetCollection<T>(typeof(T).Name).Find(predicate).SingleOrDefaultAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(GetSingleItemAsync));
            throw;
        }
    }

    /// <summary>
    /// Asynchronously saves the specified item to the database.
    /// </summary>
    /// <remarks>If the target collection does not exist, it may be created as part of the save operation,
    /// depending on the database configuration. Exceptions may be thrown for database connectivity issues or validation
    /// errors.</remarks>
    /// <typeparam name="T">The type of the item to save.</typeparam>
    /// <param name="item">The item to be saved to the database. Cannot be null.</param>
    /// <returns>A task that represents the asynchronous save operation. The result is true if the item is saved successfully;
    /// otherwise, an exception is thrown.</returns>
    public async Task<bool> SaveAsync<T>(T item)
    {
        try
        {

            var collection = database.GetCollection<T>(typeof(T).Name);
            await collection.InsertOneAsync(item);

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(SaveAsync));
            throw;
        }
    }

    /// <summary>
    /// Asynchronously saves multiple items to the database, storing each item in a collection named after its type.
    /// </summary>
    /// <remarks>If any item fails to save, the operation may leave the database in a partially updated state.
    /// Exceptions may be thrown for connectivity or serialization issues.</remarks>
    /// <typeparam name="T">The type of the items to save. Determines the name of the target database collection.</typeparam>
    /// <param name="items">The list of items to save. Cannot be null or empty.</param>
    /// <returns>A task that represents the asynchronous operation. The result is <see langword="true"/> if all items are
    /// saved successfully; otherwise, an exception is thrown.</returns>
    public async Task<bool> SaveMultipleAsync<T>(List<T> items)
    {
        try
        {
            var collection = database.GetCollection<T>(typeof(T).Name);
            await collection.InsertManyAsync(items);

            return true;

        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(SaveMultipleAsync));
            throw;
        }
    }

    /// <summary>
    /// Asynchronously updates the specified item in the database that matches the given predicate.
    /// </summary>
    /// <typeparam name="T">The type of the item to update.</typeparam>
    /// <param name="item">The item containing updated values to be saved to the database. Cannot be null.</param>
    /// <param name="predicate">An expression that defines the criteria for locating the item to update. Cannot be null.</param>
    /// <returns>A task that represents the asynchronous update operation. The task result contains <c>true</c> if the item was
    /// successfully updated; otherwise, <c>false</c>.</returns>
    public async Task<bool> UpdateAsync<T>(T item, Expression<Func<T, bool>> predicate = default)
    {
        try
        {
            if (predicate is null)
            {
                throw new NullReferenceException();
            }
            var collection = database.GetCollection<T>(typeof(T).Name);
            var result = await collection.ReplaceOneAsync(predicate, item);

            return result.MatchedCount > 0;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(UpdateAsync));
            throw;
        }
    }

    /// <summary>
    /// Asynchronously updates multiple documents in the collection associated with type T based on their Id property.
    /// </summary>
    /// <remarks>If an item does not have an Id property, it will be skipped and not included in the
    /// update.</remarks>
    /// <typeparam name="T">The type of objects to update. Each object must have an Id property used to identify the document to update.</typeparam>
    /// <param name="items">The list of objects to update. Each object is matched to the corresponding document by its Id property.</param>
    /// <returns>A task that represents the asynchronous update operation. The task result contains the number of documents that
    /// were modified.</returns>
    public async Task<long> UpdateMultipleAsync<T>(List<T> items)
    {
        try
        {
            var bulkList = new List<WriteModel<T>>();
            var filter = Builders<T>.Filter;
            var collection = database.GetCollection<T>(typeof(T).Name);

            foreach (var item in items)
            {
                foreach (var property in typeof(T).GetProperties())
                {
                    if (property.Name == "Id")
                    {
                        var itemFilter = filter.Eq(property.Name, property.GetValue(item));
                        bulkList.Add(new ReplaceOneModel<T>(itemFilter, item));

                        break;
                    }
                }
            }
            // A bulk write takes no empty list: nothing to update modifies nothing.
            if (bulkList.Count == 0)
            {
                return 0;
            }
            var result = await collection!.BulkWriteAsync(bulkList);

            return result.ModifiedCount;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(UpdateMultipleAsync));
            throw;
        }
    }

    /// <summary>
    /// Asynchronously retrieves the telemetry readings between two dates for the device with the given serial number.
    /// </summary>
    /// <remarks>The method queries the telemetry collection for the specified device, which is identified by
    /// appending the serial number to the base name "Telemetry". Readings are sorted by timestamp. If the collection
    /// does not exist, the result will be an empty list.</remarks>
    /// <param name="serialNumber">The serial number of the device whose telemetry readings are to be retrieved. This value is appended to the
    /// collection name for database lookup.</param>
    /// <param name="startDate">The earliest timestamp to include.</param>
    /// <param name="endDate">The latest timestamp to include.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a list of telemetry readings for the
    /// specified device. The list is empty if no readings are found.</returns>
    public async Task<List<Telemetry>> GetReadingsForDeviceBetweenDatesAsync(string serialNumber, DateTime startDate, DateTime endDate)
    {
        try
        {
            var collection = database.GetCollection<Telemetry>($"Telemetry{serialNumber}");
            return await collection.Find(x => x.Timestamp >= startDate && x.Timestamp <= endDate)
                .SortBy(x => x.Timestamp).ToListAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(GetReadingsForDeviceBetweenDatesAsync));
            throw;
        }
    }

    /// <summary>
    /// Asynchronously saves multiple telemetry readings to the database collection associated with the specified
    /// serial number.
    /// </summary>
    /// <remarks>If the target collection does not exist, it will be created automatically by the database. This
    /// method is suitable for bulk inserts and does not overwrite existing readings. An ascending index on the
    /// Timestamp property is created after insertion.</remarks>
    /// <param name="serialNumber">The serial number identifying the device for which the telemetry readings are being saved. This value is used
    /// to determine the database collection name.</param>
    /// <param name="items">The list of telemetry readings to save. Cannot be null or empty.</param>
    /// <returns>A task that represents the asynchronous save operation. The task result contains <see langword="true"/> if the
    /// readings are successfully saved; otherwise, an exception is thrown.</returns>
    public async Task<bool> SaveMultipleReadingsAsync(string serialNumber, IReadOnlyList<Telemetry> items)
    {
        try
        {
            var collection = database.GetCollection<Telemetry>($"Telemetry{serialNumber}");
            await collection.InsertManyAsync(items);
            var indexOptions = new CreateIndexOptions();
            var indexModel = new CreateIndexModel<Telemetry>(Builders<Telemetry>.IndexKeys.Ascending(x => x.Timestamp), indexOptions);
            await collection.Indexes.CreateOneAsync(indexModel);

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(SaveMultipleReadingsAsync));
            throw;
        }
    }

    /// <summary>
    /// Asynchronously saves a single telemetry reading to the database collection associated with the specified serial
    /// number and ensures an index exists on the Timestamp property for efficient querying.
    /// </summary>
    /// <remarks>If the collection for the specified serial number does not exist, it will be created
    /// automatically. An ascending index on the Timestamp property is created after insertion to optimize retrieval
    /// performance.</remarks>
    /// <param name="serialNumber">The serial number identifying the device collection in which to save the telemetry reading.</param>
    /// <param name="item">The telemetry reading to save. Cannot be null.</param>
    /// <returns>A task that represents the asynchronous save operation. The task result is true if the reading is saved
    /// successfully; otherwise, an exception is thrown.</returns>
    public async Task<bool> SaveReadingAsync(string serialNumber, Telemetry item)
    {
        try
        {
            var collection = database.GetCollection<Telemetry>($"Telemetry{serialNumber}");
            await collection.InsertOneAsync(item);
            var indexOptions = new CreateIndexOptions();
            var indexModel = new CreateIndexModel<Telemetry>(Builders<Telemetry>.IndexKeys.Ascending(x => x.Timestamp), indexOptions);
            await collection.Indexes.CreateOneAsync(indexModel);

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(SaveReadingAsync));
            throw;
        }
    }


    /// <summary>
    /// Creates database indexes to optimize query performance for frequently accessed collections and properties.
    /// </summary>
    /// <remarks>Called after the database connection has been established. Index creation is started
    /// asynchronously without waiting for it to complete.</remarks>
    private void CreateIndexes()
    {
        try
        {
            // Create index for IDevice collection so we can find by id and serial number
            var deviceCollection = database.GetCollection<IDevice>(typeof(IDevice).Name);

            var deviceOptions = new CreateIndexOptions();
            var deviceIndexModel = new CreateIndexModel<IDevice>(Builders<IDevice>.IndexKeys.Ascending(x => x.Id).Ascending(x => x.SerNo), deviceOptions);
            deviceCollection.Indexes.CreateOneAsync(deviceIndexModel);

            // Create index for Telemetry data collection so we can find by timestamp
            var telemetryFileCollection = database.GetCollection<TelemetryFile>(typeof(TelemetryFile).Name);

            var telemetryFileOptions = new CreateIndexOptions();
            var telemetryFileIndexModel = new CreateIndexModel<TelemetryFile>(Builders<TelemetryFile>.IndexKeys.Ascending(x => x.Id).Ascending(x => x.SerNo).Ascending(x => x.Timestamp), telemetryFileOptions);
            telemetryFileCollection.Indexes.CreateOneAsync(telemetryFileIndexModel);

            var alarmCollection = database.GetCollection<Alarm>(typeof(Alarm).Name);
            var alarmOptions = new CreateIndexOptions();
            var alarmIndexModel = new CreateIndexModel<Alarm>(Builders<Alarm>.IndexKeys.Ascending(x => x.SerNo).Ascending(x => x.Timestamp), alarmOptions);
            alarmCollection.Indexes.CreateOneAsync(alarmIndexModel);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(CreateIndexes));
            throw;
        }
    }
    /// <summary>
    /// Asynchronously removes all data from the database, including all telemetry readings, alarm logs, and registered
    /// devices.
    /// </summary>
    /// <remarks>This method permanently deletes all documents from the database collections. Use with
    /// caution, as this operation cannot be undone.</remarks> <returns>A task that represents the asynchronous delete
    /// operation. The result is <see langword="true"/> if the database was successfully cleared; otherwise, an
    /// exception is thrown.</returns>
    public async Task<bool> ClearDatabaseAsync()
    {
        try
        {
            // Delete all data from the database, this will include all the telemetry readings, alarms logs, and devices
            await database.DropCollectionAsync(typeof(TelemetryFile).Name);
            await database.DropCollectionAsync(typeof(Alarm).Name);
            var devices = await GetAllAsync<IDevice>();
            foreach (var device in devices)
            {
                await database.DropCollectionAsync($"Telemetry{device.SerNo}");
            }
            await database.DropCollectionAsync(typeof(IDevice).Name);

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(ClearDatabaseAsync));
            throw;
        }
    }

    #endregion
}

/*
 * Loads and saves user options as indented JSON in one fixed file under the local application-data
 * folder, moving values between an options view and an Options model. The constructor sets up a
 * mapping from the view interface to the model. Save relies on that mapping to copy the view's
 * properties. Load copies ten properties back by hand. When no view was given, Load makes the
 * loaded model itself the view.
 */
using System;
using Tortalia.EasyDatabaseCreatorLogic.Views;
using Tortalia.EasyDatabaseCreatorLogic.Models;
using System.IO;
using Newtonsoft.Json;
using KellermanSoftware.Common;
using AutoMapper;

namespace Tortalia.EasyDatabaseCreatorLogic.Presenters
{
    public class OptionsPresenter
    {
        /// <summary>
        /// Static, so only the first presenter built in the process configures the mapping, and
        /// later ones reuse it.
        /// </summary>
        static bool _initialized;

        public IOptionsView View { get; set; }

        public OptionsPresenter(IOptionsView optionsView)
        {
            View = optionsView;

            if (!_initialized)
            {
                _initialized = true;
                Mapper.Initialize(cfg =>
                {
                    cfg.CreateMap<IOptionsView, Options>();
                });
            }
        }

        /// <summary>
        /// Update the model from the view
        /// </summary>
        public void Load()
        {
            Options options = new Options();

            var optionsFilePath = GetFilePath();

            // With no file saved yet, the defaults of a new Options are used.
            if (File.Exists(optionsFilePath))
            {
                options = JsonConvert.DeserializeObject<Options>(File.ReadAllText(optionsFilePath));
            }

            if (View == null)
            {
                // Options can be assigned as the view, so a caller with no UI can still read the
                // settings through View.
                View = options;
            }
            else
            {
                View.TableNamingConvention = options.TableNamingConvention;
                View.PluralTableNames = options.PluralTableNames;
                View.ColumnNamingConvention = options.ColumnNamingConvention;

                View.PrimaryKeyConvention = options.PrimaryKeyConvention;
                View.PrimaryKeyType = options.PrimaryKeyType;
                View.PrimaryKeyDatabaseType = options.PrimaryKeyDatabaseType;

                View.AutomaticallyCreatePrimaryKey = options.AutomaticallyCreatePrimaryKey;
                View.AutomaticallyCreateForeignKey = options.AutomaticallyCreateForeignKey;

                View.DefaultUpdateForeignKeyAction = options.DefaultUpdateForeignKeyAction;
                View.DefaultDeleteForeignKeyAction = options.DefaultDeleteForeignKeyAction;
            }
        }

        /// <summary>
        /// Update the view from the model
        /// </summary>
        public void Save()
        {
            Options options = new Options();

            // Copies the view's values into the new model through the mapping set up in the
            // constructor.
            Mapper.Map(View, options);

            string strOptions = JsonConvert.SerializeObject(options, Formatting.Indented);

            var path = FileUtil.ExtractPath(GetFilePath());
            
            // Creating the folder first lets the first save succeed where nothing has been stored
            // yet.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            File.WriteAllText(GetFilePath(), strOptions);
        }

        public string GetFilePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "KellermanSoftware", "EasyDatabaseCreator", "Options.json");
        }
    }
}

#!/usr/bin/python3
# Stands in for the traffic controller's FTP service, which can't be had here. Serves the folder
# given as its argument as the controller's file system on 127.0.0.1 port 21, through Debian's
# python3-pyftpdlib, with the controller's accounts: atc lists and downloads, root may also
# delete. The logs then lie under that folder: mnt/sd_card/cuLogging and atc/ramdata/cuLogging
# (CU logs), mnt/sd_card/spltyLogging and root/northwind/Logging/spltyLogging (split and TSP logs).
# Run it with /usr/bin/python3 stubs/controller-ftp.py FOLDER (port 21 needs root).
import sys

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

folder = sys.argv[1]
authorizer = DummyAuthorizer()
authorizer.add_user("atc", "<ftp-password>", folder, perm="elr")
authorizer.add_user("root", "<root-password>", folder, perm="elrd")
FTPHandler.authorizer = authorizer
FTPServer(("127.0.0.1", 21), FTPHandler).serve_forever()

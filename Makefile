# the provider, its native stand-ins, its tests, and a run as the agent would start it
SOAP_PORT = 8731
AGENT_PORT = 1920
OUT = $(CURDIR)/src/bin/Debug/net48
STUBS = stubs/libke4cpcidll.so stubs/libke4libcclog.so
SOAP_STANDIN = python3 stubs/pointvalue_server.py $(SOAP_PORT) stubs/pointvalues.txt

export LD_LIBRARY_PATH := $(CURDIR)/stubs:$(LD_LIBRARY_PATH)
export MONO_IOMAP = all

all: $(STUBS)
	dotnet build src

stubs/lib%.so: stubs/%.c
	gcc -Wall -shared -fPIC -o $@ $<

test: $(STUBS)
	$(SOAP_STANDIN) & pid=$$!; sleep 1; \
	dotnet test tests/BradaLia.Tests; rc=$$?; kill $$pid; exit $$rc

run: all
	mkdir -p $(OUT)/logs
	$(SOAP_STANDIN) & pid=$$!; sleep 1; \
	AGENT_BIN_DIR=$(OUT) KE6_INSTANCE_NAME=$${KE6_INSTANCE_NAME:-demo} mono $(OUT)/BradaLia.exe $(AGENT_PORT); \
	rc=$$?; kill $$pid; exit $$rc

.PHONY: all test run
